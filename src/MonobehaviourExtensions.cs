/*
 * Extension methods that fetch Behaviour components from a GameObject. RequireComponent returns
 * the one on the object or adds one. The GetReference and GetReferenceInChildren pairs search the
 * object and its children, and their ref overloads cache the result in a caller's field so the
 * search runs only while that field is null.
 */
using UnityEngine;

public static class MonobehaviourExtensions
{
    public static T RequireComponent<T>(this GameObject go)  where T : Behaviour
    {
        // GetComponent looks only at this object itself, so a T on a child does not prevent adding
        // a new one here.
        T reference = go.GetComponent<T>();
        if(reference == null)
        {
            reference = go.AddComponent<T>();
        }

        return reference;
    }

    public static T GetReference<T>(this GameObject go, ref T behaviour, bool showError = true) where T : Behaviour
    {
        // Unity's overloaded == treats a destroyed component as null, so a field whose component
        // was destroyed is searched for again.
        if (behaviour != null)
        {
            return behaviour;
        }
        else
        {
            behaviour = GetReference<T>(go, showError);
            return behaviour;
        }
    }

    public static T GetReference<T>(this GameObject go, bool showError = true) where T : Behaviour
    {
        T reference = go.GetComponentInChildren<T>();

        // When showError is false, a missing component returns null without logging.
        if (reference == null && showError)
        {
            DKCLog.Error("Could not find Component:[{0}] on GameObject:[{1}]. " +
                "A whole bunch of stuff is probably going to break now.",
                typeof(T), go.name);
        }

        return reference;
    }

    public static T GetReferenceInChildren<T>(this GameObject go, ref T behaviour, bool showError = true) where T : Behaviour
    {
        if (behaviour != null)
        {
            return behaviour;
        }
        else
        {
            behaviour = GetReferenceInChildren<T>(go, showError);
            return behaviour;
        }
    }

    public static T GetReferenceInChildren<T>(this GameObject go, bool showError = true) where T : Behaviour
    {
        T reference = go.GetComponentInChildren<T>();

        if (reference == null && showError)
        {
            DKCLog.Error("Could not find Component:[{0}] on GameObject:[{1}]. " +
                "A whole bunch of stuff is probably going to break now.",
                typeof(T), go.name);
        }

        return reference;
    }
}
