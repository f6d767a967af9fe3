/*
 * Holds inspector references to six entry populators: first, second and third place, plus the rows
 * above, at and below the local entry. It has no logic of its own.
 */
using UnityEngine;
using MelriLor.Localisation;

public class TopEmployeesTab : MonoBehaviour
{
    [Header("Leaderboard entries")]
    [SerializeField] private LeaderboardEntryPopulator m_number1;
    [SerializeField] private LeaderboardEntryPopulator m_number2;
    [SerializeField] private LeaderboardEntryPopulator m_number3;
    [SerializeField] private LeaderboardEntryPopulator m_above;
    [SerializeField] private LeaderboardEntryPopulator m_local;
    [SerializeField] private LeaderboardEntryPopulator m_below;
}
