/*
 * Spawns a pooled goblin poof under a parent, starts its animation, and hands it to the pool's
 * Despawn with a 4-second value before returning it.
 */
using UnityEngine;

public class PoolManager : MonoBehaviour
{
    [SerializeField]
    private GoblinPoofPool m_goblinPoofPool;
    [SerializeField]
    private GoblinPoof m_goblinPoofPrefab;

    public GoblinPoof CreateGoblinPoof(Transform parent)
    {
        GoblinPoof poof = m_goblinPoofPool.Spawn(m_goblinPoofPrefab, parent, true);
        poof.PlayAnimation();
        m_goblinPoofPool.Despawn(poof, 4.0f);
        return poof;
    }
}
