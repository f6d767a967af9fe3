/*
 * Pooled effect that moves to a given position and fires the GoblinAppear trigger on the first
 * Animator in its children.
 */
using Clicker.Core;
using MelriLor;
using UnityEngine;

public class GoblinPoof : MonoBehaviour
{
    public void PlayAnimation()
    {
        Animator theAnim = GetComponentInChildren<Animator>();
        theAnim.SetTrigger("GoblinAppear");
    }

    public void SetPosition(Vector3 position)
    {
        transform.position = position;
    }
}

public class GoblinPoofPool : PrefabPool<GoblinPoof>
{
}
