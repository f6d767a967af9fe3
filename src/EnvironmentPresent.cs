/*
 * Holds inspector-assigned scene anchors for a present area: paired left and right spawn, patrol
 * and floor points, parents for the present and its box, a visual bounds component, and pet spawn
 * and escape points. Every property is a read-only pass-through to its serialized field, so values
 * change only by editing the scene or prefab, and an unassigned field reads as null.
 */
using UnityEngine;

public class EnvironmentPresent : MonoBehaviour
{
    [SerializeField] private Transform m_leftSpawn;
    [SerializeField] private Transform m_rightSpawn;

    [SerializeField] private Transform m_leftPatrol;
    [SerializeField] private Transform m_rightPatrol;

    [SerializeField] private Transform m_leftFloor;
    [SerializeField] private Transform m_rightFloor;

    [SerializeField] private Transform m_presentContainer;
    [SerializeField] private Transform m_presentBoxContainer;

    /// <summary>
    /// Exposed as VisualBounds for callers to read; this class never queries it itself.
    /// </summary>
    [SerializeField] private CharacterBounds m_visualBounds;

    [Space(10)]
    [SerializeField] private Transform m_petSpawn;
    [SerializeField] private Transform m_petEscape;

    public Transform LeftSpawnLocation { get { return m_leftSpawn; } }
    public Transform RightSpawnLocation { get { return m_rightSpawn; } }

    public Transform LeftPatrolLocation { get { return m_leftPatrol; } }
    public Transform RightPatrolLocation { get { return m_rightPatrol; } }

    public Transform LeftFloorLocation { get { return m_leftFloor; } }
    public Transform RightFloorLocation { get { return m_rightFloor; } }

    public Transform PresentContainer { get { return m_presentContainer; } }
    public Transform PresentBoxContainer { get { return m_presentBoxContainer; } }

    public CharacterBounds VisualBounds { get { return m_visualBounds; } }

    public Transform PetSpawnLocation { get { return m_petSpawn; } }
    public Transform PetEscapeLocation { get { return m_petEscape; } }
}
