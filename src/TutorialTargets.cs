/*
 * Static registry that maps target ids to tutorial visual targets, held in one private instance.
 * Adding keeps the first target registered under an id. Removing deletes an entry only if it holds
 * that same object, so an older target cannot drop a newer one with the same id. Unknown ids log
 * an error and return null.
 */
using System.Collections.Generic;
using UnityEngine;

public class TutorialTargets
{
    private Dictionary<string, TutorialVisualTarget> m_targets;

    private TutorialTargets() { m_targets = new Dictionary<string, TutorialVisualTarget>(); }

    private static TutorialTargets s_instance = new TutorialTargets();

    public static TutorialVisualTarget GetTarget(string targetID)
    {
        TutorialVisualTarget ret = null;

        if (!s_instance.m_targets.TryGetValue(targetID, out ret))
        {
            DKCLog.Error("Attempted to get a target that hasn't been registered! " + targetID);
        }

        return ret;
    }

    public static void AddTarget(TutorialVisualTarget target)
    {
        if (s_instance.m_targets.ContainsKey(target.TargetId))
        {
            return;
        }

        s_instance.m_targets[target.TargetId] = target;
    }

    public static void RemoveTarget(TutorialVisualTarget target)
    {
        TutorialVisualTarget registered;
        if (s_instance.m_targets.TryGetValue(target.TargetId, out registered) && registered == target)
        {
            s_instance.m_targets.Remove(target.TargetId);
        }
    }
}
