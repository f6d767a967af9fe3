/*
 * Calls Initialise, and later Shutdown, on the IInitialised component of each listed GameObject,
 * in list order for both; an object without such a component makes the call throw.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameSceneInitialiser : SingletonInstance<GameSceneInitialiser>, IInitialised
{
    [SerializeField]
    private List<GameObject> m_objectsToInitialise = new List<GameObject>();

    public void Initialise()
    {
        for (int i = 0; i < m_objectsToInitialise.Count; ++i)
        {
            IInitialised o = m_objectsToInitialise[i].GetComponent<IInitialised>();
            o.Initialise();
        }
    }

    public void Shutdown()
    {
        for (int i = 0; i < m_objectsToInitialise.Count; ++i)
        {
            IInitialised o = m_objectsToInitialise[i].GetComponent<IInitialised>();
            o.Shutdown();
        }
    }
}
