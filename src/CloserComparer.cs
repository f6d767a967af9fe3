/*
 * Orders spell targets by the distance of their RoomPosition from ReferencePoint, nearer first.
 * Callers set ReferencePoint on the shared CachedInstance before sorting with it.
 */
using System.Collections.Generic;
using UnityEngine;

public sealed class CloserComparer : IComparer<ISpellTarget>
{
    private static CloserComparer s_cachedInstance = new CloserComparer();

    public float ReferencePoint;

    public static CloserComparer CachedInstance { get { return s_cachedInstance; } }
    public int Compare(ISpellTarget a, ISpellTarget b) { return Closer(a, b, ReferencePoint); }

    private static int Closer(ISpellTarget a, ISpellTarget b, float referencePoint)
    {
        float a_dist = Mathf.Abs(a.RoomPosition - referencePoint);
        float b_dist = Mathf.Abs(b.RoomPosition - referencePoint);
        // The difference is scaled by 10000 before truncating so that gaps under one unit still
        // order targets: distances 0.3 and 0.5 give -2000.
        return (int)((a_dist - b_dist) * 10000f);
    }
}
