/*
 * Predicate for keeping spell targets on one side of ReferencePoint. Callers set ReferencePoint
 * and Facing on the shared CachedInstance and pass its Predicate, which is built once in the
 * constructor.
 */
using UnityEngine;
using System;

public sealed class TargetInFront
{
    private static TargetInFront s_cachedInstance = new TargetInFront();
    private Predicate<ISpellTarget> m_targetInFrontPredicateCached;

    public float ReferencePoint;
    public float Facing;

    public static TargetInFront CachedInstance { get { return s_cachedInstance; } }
    public Predicate<ISpellTarget> Predicate { get { return m_targetInFrontPredicateCached; } }

    public TargetInFront()
    {
        m_targetInFrontPredicateCached = new Predicate<ISpellTarget>(InFront);
    }

    public bool InFront(ISpellTarget target)
    {
        return InFrontCalculation(target, ReferencePoint, Facing);
    }

    private static bool InFrontCalculation(ISpellTarget target, float referencePoint, float facing)
    {
        // The sign of Facing picks the side. With reference 5 and Facing -1, a target at 3 gives
        // (-2)(-1)=2 and counts, while a target exactly at 5 never does.
        bool inFront = (target.RoomPosition - referencePoint) * facing > 0f;
        return inFront;
    }
}
