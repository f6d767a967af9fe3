/*
 * An empty PropertyAttribute with no settings; any effect comes from a drawer that checks for it.
 */
using UnityEngine;

public class EnumFlagsAttribute : PropertyAttribute
{
	public EnumFlagsAttribute ()
	{
	}
}
