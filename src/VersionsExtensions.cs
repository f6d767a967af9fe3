/*
 * Returns the Description attribute text declared on a Versions enum member, or an empty string
 * when the member has none.
 */
using System.ComponentModel;
using System.Reflection;

public static class VersionsExtensions
{
	public static string ToDescriptionString(this Versions val)
	{
		DescriptionAttribute[] array = (DescriptionAttribute[])val.GetType().GetField(val.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), inherit: false);
		if (array.Length <= 0)
		{
			return string.Empty;
		}
		return array[0].Description;
	}
}
