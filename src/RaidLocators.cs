/*
 * Holds scene transforms that mark a raid room's start, end, defender, attacker, trap and raider
 * slots. It converts local x positions and sizes into fractions of the start-to-end span, and
 * keeps raider slots in one flat list of three per range.
 */
using System.Collections.Generic;
using UnityEngine;

public class RaidLocators : MonoBehaviour
{
    [SerializeField]
    private Transform m_start;

    [SerializeField]
    private Transform m_end;

    [SerializeField]
    private Transform m_defender;

    [SerializeField]
    private Transform m_attacker;

    [SerializeField]
    private Transform m_trap;

    [SerializeField]
    private List<Transform> m_raiderLocators;

    public Transform StartLocator
    {
        get
        {
            return m_start;
        }
    }

    public Transform EndLocator
    {
        get
        {
            return m_end;
        }
    }

    public Transform DefenderLocator
    {
        get
        {
            return m_defender;
        }
    }

    public Transform AttackerLocator
    {
        get
        {
            return m_attacker;
        }
    }

    public Transform TrapLocator
    {
        get
        {
            return m_trap;
        }
    }

    public float GetLogicalPosition(Vector3 position, bool forRaider = false)
    {
        return GetLogicalPosition(position.x, forRaider);
    }

    /// <summary>
    /// Maps x linearly so that the start locator gives 0 and the end gives 1. With start at -5 and
    /// end at 5, x 2.5 gives 0.75, or 0.25 when forRaider flips the scale. Start and end must
    /// differ in x, or the result is infinite or NaN; positions outside the span fall below 0 or
    /// above 1.
    /// </summary>
    public float GetLogicalPosition(float position, bool forRaider = false)
    {
        float x = m_start.localPosition.x;
        float x2 = m_end.localPosition.x;
        float num = (position - x) / (x2 - x);
        if (forRaider)
        {
            num = 1f - num;
        }
        return num;
    }

    /// <summary>
    /// Divides by the sum of the absolute start and end x; with start -5 and end 5, a size of 2
    /// becomes 0.2.
    /// </summary>
    public float GetLogicalSize(float size)
    {
        float x = m_start.localPosition.x;
        float x2 = m_end.localPosition.x;
        return size / (Mathf.Abs(x) + Mathf.Abs(x2));
    }

    public Transform GetRaiderLocator(Range range, int slotIndex)
    {
        // Three slots per range, so range value 1 with slot 2 reads entry 5. An out-of-range index
        // is logged, and then the list indexer throws.
        int num = (int)range * 3 + slotIndex;
        if (num >= m_raiderLocators.Count || num < 0)
        {
            Debug.LogError(num);
        }
        return m_raiderLocators[num];
    }
}
