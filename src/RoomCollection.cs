/*
 * Keeps the room and roof RoomUI lists for a dungeon, gives each added room its list position as
 * its index, and passes mode changes (PvP, defense setup) on to every room. Each frame, Update
 * turns every room on or off based on its height relative to the environment camera and on whether
 * the own dungeon's generator group is bought. Configure must run before rooms are added, because
 * it replaces the room list.
 */
using System.Collections.Generic;
using UnityEngine;

public class RoomCollection : MonoBehaviour
{
    /// <summary>
    /// Roofs are kept apart from rooms: they get no index, are not reversed by InvertRooms and
    /// receive none of the mode broadcasts.
    /// </summary>
    private List<RoomUI> m_allRooms = new List<RoomUI>(10);

    private List<RoomUI> m_allRoofs = new List<RoomUI>(10);

    /// <summary>
    /// Stays -1 until Configure runs; Update scales it into the band height.
    /// </summary>
    private float m_roomSpacing = -1f;

    public int Count
    {
        get
        {
            return m_allRooms.Count;
        }
    }

    /// <summary>
    /// Builds a fresh room list, discarding rooms already added, but leaves the roof list as it is.
    /// </summary>
    public void Configure(float spacing)
    {
        m_allRooms = new List<RoomUI>(10);
        m_roomSpacing = spacing;
    }

    public void AddRoom(RoomUI room)
    {
        m_allRooms.Add(room);
        // The index is the count minus one, so the first room gets 0; RoomUI.Initialise uses it as
        // the generator index and inside tutorial ids.
        room.Initialise(m_allRooms.Count - 1);
    }

    public void AddRoof(RoomUI roof)
    {
        m_allRoofs.Add(roof);
    }

    public RoomUI GetRoom(int index)
    {
        if (index < 0 || index >= m_allRooms.Count)
        {
            DKCLog.Error("Trying to access a room out of range! index: " + index, new object[0]);
            return null;
        }
        return m_allRooms[index];
    }

    public RoomUI GetRoof(int index)
    {
        if (index < 0 || index >= m_allRoofs.Count)
        {
            DKCLog.Error("Trying to access a roof out of range! index: " + index, new object[0]);
            return null;
        }
        return m_allRoofs[index];
    }

    public void InvertRooms()
    {
        // Only reorders the list; the indices handed out by AddRoom stay the same, so after
        // inversion GetRoom(0) returns the room that was initialised with the highest index.
        m_allRooms.Reverse();
    }

    public void GoingToPvP()
    {
        for (int i = 0; i < m_allRooms.Count; i++)
        {
            RoomUI roomUI = m_allRooms[i];
            roomUI.GoingToPvP();
        }
    }

    public void ReturningFromPvP()
    {
        for (int i = 0; i < m_allRooms.Count; i++)
        {
            RoomUI roomUI = m_allRooms[i];
            roomUI.ReturningFromPvP();
        }
    }

    public void EnteringDefenseSetup()
    {
        for (int i = 0; i < m_allRooms.Count; i++)
        {
            RoomUI roomUI = m_allRooms[i];
            roomUI.EnteringDefenseSetup();
        }
    }

    public void ExitingDefenseSetup()
    {
        for (int i = 0; i < m_allRooms.Count; i++)
        {
            RoomUI roomUI = m_allRooms[i];
            roomUI.ExitingDefenseSetup();
        }
    }

    private void Update()
    {
        Camera environmentCamera = SingletonInstance<Cameras>.Instance.EnvironmentCamera;
        float cameraY = environmentCamera.transform.position.y;
        // The band half-height is 2.35 room spacings; a spacing of 4 gives 9.4.
        float bandHalfHeight = m_roomSpacing * 2.35f;
        // In the own dungeon, every room is deactivated while the generator group is missing or
        // unpurchased; outside it, this flag never hides rooms.
        bool hideAllRooms = EnvironmentManager.IsInOwnDungeon && (EnvironmentManager.CurrencyGeneratorList == null || !EnvironmentManager.CurrencyGeneratorList.IsPurchased);
        for (int i = 0; i < m_allRooms.Count; i++)
        {
            RoomUI roomUI = m_allRooms[i];
            float roomY = roomUI.transform.position.y;
            bool inVisibleBand = roomY < cameraY - bandHalfHeight && roomY > cameraY + bandHalfHeight;
            roomUI.gameObject.SetActive(inVisibleBand && !hideAllRooms);
        }
    }
}
