/*
 * Lists app versions as ordered ints with display strings in Description attributes; ALL at 0 sits
 * below every version.
 */
using System.ComponentModel;

public enum Versions : int
{
    [Description("All")]
    ALL = 0,
    [Description("1.0")]
    VERSION_1_0 = 1,
    [Description("1.1")]
    VERSION_1_1 = 10,
    [Description("1.2")]
    VERSION_1_2 = 20,
    [Description("1.2.2")]
    VERSION_1_2_2 = 30,
    [Description("1.3")]
    VERSION_1_3 = 40,
    [Description("1.4")]
    VERSION_1_4 = 50,
    [Description("1.5")]
    VERSION_1_5 = 60,
    /// <summary>
    /// Point release 1.5.1 gets 61, one above 1.5 at 60, while 1.2.2 took the next ten, 30.
    /// </summary>
    [Description("1.5.1")]
    VERSION_1_5_1 = 61,
    [Description("1.5.2")]
    VERSION_1_5_2 = 62,
    [Description("1.6")]
    VERSION_1_6 = 70,
    [Description("1.7")]
    VERSION_1_7 = 80,
}
