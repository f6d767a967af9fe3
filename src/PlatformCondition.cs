/*
 * Looks only at the configured PlatformType flags: the result is whether the Android bit is set
 * among them.
 */
using UnityEngine;

public class PlatformCondition : TutorialCondition
{
    PlatformType m_platform = PlatformType.Android;

    public PlatformCondition(PlatformType platform)
    {
        m_platform = platform;
    }

    public override bool IsConditionMet()
    {
        bool isPlatformType = false;
        // Android|IOS is 6, and 6 & 2 is 2, so true; IOS alone is 4, and 4 & 2 is 0, so false.
        isPlatformType = isPlatformType || ((m_platform & PlatformType.Android) != 0);
        return isPlatformType;
    }

    [System.Flags]
    public enum PlatformType
    {
        Editor = 1,
        Android = 2,
        IOS = 4
    }
}
