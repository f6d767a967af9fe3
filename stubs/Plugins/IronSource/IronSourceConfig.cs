// Stand-in for ironSource's configuration singleton (IronSourceConfig): settings are accepted and ignored.

public class IronSourceConfig
{
    private static readonly IronSourceConfig s_instance = new IronSourceConfig();

    public static IronSourceConfig Instance
    {
        get { return s_instance; }
    }

    public void setClientSideCallbacks(bool enabled)
    {
    }
}
