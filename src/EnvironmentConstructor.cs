/*
 * Builds the vertical stack of room prefabs and swaps the top environment for the chosen location.
 * BuildRooms creates one room per RoomData and fills it with facade, purchase-state, darkenator
 * and room-model children. It records a RoomMaterials per room, adds raid locators and dividers,
 * then places the camera. BuildEnvironment later replaces only the top environment, the divider
 * sprites and the tints, so it relies on BuildRooms having already filled m_roomMaterials and
 * m_dividers. Tinting goes through cloned materials, so one location colour reaches every room at
 * once.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;

using Clicker.Core;

public class EnvironmentConstructor : MonoBehaviour
{
#region Fields
    [SerializeField]
    private RoomCollection  m_roomParent;

    [SerializeField]
    private Transform       m_roomLocatorsParent;

    [SerializeField]
    private Transform       m_topEnvironmentParent;

    [SerializeField]
    private Camera          m_camera;

    /// <summary>
    /// Set before the bounds check, so it keeps the requested index even when location 0 is built
    /// instead. BuildRooms reads it to choose divider sprites.
    /// </summary>
    public int currentEnvironmentIndex;

	[SerializeField]
    private EnvironmentData m_data = new EnvironmentData();

    /// <summary>
    /// One entry per built room, in room order, so entry i lines up with m_data.Rooms[i] in
    /// TintEnvironment.
    /// </summary>
    private List<RoomMaterials> m_roomMaterials = new List<RoomMaterials>();
    /// <summary>
    /// Facade and divider materials. They always take the plain location tint, with no per-room
    /// override.
    /// </summary>
    private RoomMaterials m_globalMaterials = new RoomMaterials();
    /// <summary>
    /// Divider images whose sprites UpdateDividerImages swaps. BuildDividers fills this list.
    /// </summary>
    private List<Image> m_dividers;
    private List<Sprite> m_dividerSprites;
#endregion

#region Methods
    public EnvironmentData EnvironmentData { get { return m_data; } }

    public void ClearEnvironment()
    {
        EmptyContainer(m_topEnvironmentParent);
    }

    public void BuildEnvironment(int index)
    {
        currentEnvironmentIndex = index;
        if (index < 0 || index >= m_data.Locations.Length)
        {
            DKCLog.Warning("Trying to build a location out of bounds! (defaulting to 0) : " + index);
            index = 0;
        }

        LocationData location = m_data.Locations[index];
        ClearEnvironment();

        // Create top environment
        Spawn3DChild(m_topEnvironmentParent, location.TopEnvironmentTemplate);

        // Populate divider sprites
        UpdateDividerSprites(location);

        // Update divider sprites on dividers
        UpdateDividerImages();

        // Apply location tint
        ApplyTints(index);
    }

    private void UpdateDividerSprites(LocationData location)
    {
        // Cache sprites
        m_dividerSprites = new List<Sprite>();

        Sprite s = null;
        // One sprite per divider slot, matching BuildDividers' count. For example, 9 rooms give 7
        // sprites: slot 0 is the entrance image and slot 6 the roof image, when those are set, and
        // the rest use the room separator. Fewer than 3 rooms leave the list empty.
        int num = m_data.Rooms.Length - 2;
        for (int i = 0; i < num; i++)
        {
            if (i == 0 && location.EntranceSeparatorImage != null)
            {
                s = location.EntranceSeparatorImage;
            }
            else if (i == num - 1 && location.RoofSeparatorImage != null)
            {
                s = location.RoofSeparatorImage;
            }
            else
            {
                s = location.RoomSeperatorImage;
            }

            m_dividerSprites.Add(s);
        }
    }

    private void UpdateDividerImages()
    {
        if (m_dividerSprites == null || m_dividerSprites.Count <= 0)
        {
            return;
        }

        if (m_dividers == null || m_dividers.Count <= 0)
        {
            return;
        }

        // Sprites are copied only when both lists are non-empty and the same length. Otherwise the
        // dividers keep their current sprites.
        if (m_dividers.Count != m_dividerSprites.Count)
        {
            return;
        }

        for (int i = 0; i < m_dividers.Count; i++)
        {
            m_dividers[i].sprite = m_dividerSprites[i];
        }
    }

    public void ApplyTints(int index)
    {
        if (index < 0 || index >= m_data.Locations.Length)
        {
            DKCLog.Warning("Trying to build a location out of bounds! (defaulting to 0) : " + index);
            index = 0;
        }
        LocationData location = m_data.Locations[index];
        TintEnvironment(index, location.LocationTint);
    }

    /// <summary>
    /// Room i takes Rooms[i].LocationColorOverrides[locationIndex] when that entry exists, and the
    /// main tint otherwise. For example, location 2 paired with a room that has only 2 overrides
    /// falls back to the main tint.
    /// </summary>
    private void TintEnvironment(int locationIndex, Color mainTint)
    {
        for (int i = 0; i < m_roomMaterials.Count; i++)
        {
            Color color = mainTint;
            RoomData roomData = null;
            roomData = m_data.Rooms[i];
            if (locationIndex < roomData.LocationColorOverrides.Length)
            {
                color = roomData.LocationColorOverrides[locationIndex];
            }

            m_roomMaterials[i].SetTint(color);
        }

        m_globalMaterials.SetTint(mainTint);
    }

    public void ClearRooms()
    {
        // Children destroyed here are removed at the end of the frame, so they still count as
        // children until then.
        EmptyContainer(m_roomParent.transform);
        EmptyContainer(m_roomLocatorsParent);
        m_roomMaterials.Clear();
        // A fresh instance drops the old facade and divider clones; BuildRoom and BuildDividers
        // register the new ones.
        m_globalMaterials = new RoomMaterials();
    }

    [ContextMenu("Build Rooms")]
    public void BuildRooms()
    {
        ClearRooms();

        m_roomParent.Configure(m_data.RoomSpacing);

        int height = 0;
        for (int i = 0; i < m_data.Rooms.Length; i++)
        {

            GameObject templateParent = GameObject.Instantiate(m_data.BaseRoomTemplate, m_roomParent.transform);
            templateParent.name = "Room_" + i;
            RectTransform parentRectTransform = templateParent.transform as RectTransform;
            // height matches i, so each room sits one spacing lower. For example, room 3 with
            // RoomSpacing 400 ends up at local y -1200.
            parentRectTransform.localPosition = new Vector3(0f, -(height * m_data.RoomSpacing), 0f);
            parentRectTransform.localScale = Vector3.one;
            parentRectTransform.localRotation = Quaternion.identity;

            // Zeroes the horizontal offsets before setting the width against the current anchors.
            parentRectTransform.offsetMin = new Vector2(0f, parentRectTransform.offsetMin.y);
            parentRectTransform.offsetMax = new Vector2(0f, parentRectTransform.offsetMax.y);

            parentRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 640f);

            // Set room canvas to room camera
            Canvas roomCanvas = templateParent.GetComponent<Canvas>();
            roomCanvas.worldCamera = Cameras.Instance.EnvironmentCamera;

            // Add room sort offset to canvas, so they don't get vertices sorted with the 
            // room above. A bit like volumes in the data visualisers.
            roomCanvas.sortingOrder = (i + 1) * m_data.RoomSortOffset;

            RoomMaterials roomMaterials = new RoomMaterials();


            Dictionary<string, GameObject> tempRoomObject = BuildRoom(templateParent, m_data.Rooms[i], roomMaterials, i);

            m_roomMaterials.Add(roomMaterials);

            RoomUI created = templateParent.GetComponent<RoomUI>();

            RoofInstantiator ri = null;
            // Only room 7 reads a RoofInstantiator, taken from the object stored under
            // "unpurchased". For that room, BuildRoom points that key at the purchased object.
            if (i == 7)
                ri = tempRoomObject["unpurchased"].GetComponent<RoofInstantiator>();
            if (tempRoomObject != null)
                created.InitialiseRoomVisuals(tempRoomObject["unpurchased"], tempRoomObject["purchased"], tempRoomObject["facade"], ri);  
            BuildRoomLocators(i, created);

            m_roomParent.AddRoom(created);

            height++;
        }
        // Refreshed before BuildDividers, which reads m_dividerSprites by index.
        UpdateDividerSprites(m_data.Locations[currentEnvironmentIndex]);
        BuildDividers();

        PositionCamera(m_roomParent.GetRoom(0));
    }

    /// <summary>
    /// tan(half the vertical FOV) times aspect gives the horizontal half-width of view per unit of
    /// distance. Dividing |xMin| by it gives the distance at which the room's left edge meets the
    /// view edge. For example, xMin -320 with FOV 60 and aspect 0.5625 gives about 0.325, a
    /// distance of about 985, and a camera z 985 in front of the room.
    /// </summary>
    private void PositionCamera(RoomUI room)
    {
        RectTransform trans = room.GetComponent<RectTransform>();

        float x = trans.rect.xMin;
        float z = trans.position.z;
        
        float fieldOfViewRadians = m_camera.fieldOfView * Mathf.Deg2Rad / 2;
        float cameraViewRadius = Mathf.Tan(fieldOfViewRadians) * m_camera.aspect;

        
        float distanceFromRoom = Mathf.Abs(x / cameraViewRadius) ;
        float newZ = z - distanceFromRoom;

        m_camera.transform.position = new Vector3(m_camera.transform.position.x, m_camera.transform.position.y, newZ);
    }

    private void BuildRoomLocators(int index, RoomUI room)
    {
        Transform parent = room.transform.Find("3D");
        var raidLoc = Spawn3DChild(parent, m_data.RaidLocatorsTemplate);
        // SetParent keeps the world position here, so the locator stays where it was spawned under
        // the room's 3D node while living under the shared locators parent.
        raidLoc.transform.SetParent(m_roomLocatorsParent);
        raidLoc.name = "Room_" + index;
        room.InitialiseLocators(raidLoc.GetComponent<RaidLocators>());
    }

    private void BuildDividers()
    {
        m_dividers = new List<Image>();

        int numRooms = m_roomParent.Count;

        // Dividers go between rooms, so -2 instead of -1.
        numRooms -= 2;

        for (int i = 0; i < numRooms; i++)
        {
            Transform trans = m_roomParent.GetRoom(i).transform.Find("2D");
            GameObject divider = null;
            divider = GameObject.Instantiate(m_data.RoomSeperatorTemplate, trans, worldPositionStays: false);

            // Grab the image component for the divider and store it for later changes.
            if (i != 0)
            {
                Image image = divider.GetComponent<Image>();
                if (image != null && m_dividerSprites[i] != null)
                {
                    image.sprite = m_dividerSprites[i];
                    m_dividers.Add(image);
                }
            }            

            // We could just put the "RoomUI" game object a layer lower in heirarchy except, 
            // it would mean injecting the divider and breaks prefab funcionality.
            int index = trans.childCount;
            // childCount already includes the new divider because it was instantiated under trans.
            // Index count - 4 therefore leaves three siblings after it.
            int sibling = index - 4;
            divider.transform.SetParent(trans);
            divider.transform.SetSiblingIndex(sibling);
            m_globalMaterials.AddInTransform(divider.transform);

            RectTransform dividerTransform = divider.transform as RectTransform;
            dividerTransform.anchoredPosition = new Vector2(0f, 211f);

            // Room 0 gets a second divider, inserted at the same index and so placed just before
            // the first. Only this second one goes into m_dividers, which keeps m_dividers[k]
            // aligned with m_dividerSprites[k] for UpdateDividerImages.
            if (i == 0)
            {
                divider = GameObject.Instantiate(m_data.RoomSeperatorTemplate, trans, worldPositionStays: false);
                Image image = divider.GetComponent<Image>();
                if (image != null && m_dividerSprites[i] != null)
                {
                    image.sprite = m_dividerSprites[i];
                    m_dividers.Add(image);
                }

                divider.transform.SetParent(trans);
                divider.transform.SetSiblingIndex(sibling);
                m_globalMaterials.AddInTransform(divider.transform);
            }
        }
    }

    /// <summary>
    /// Returns the spawned objects under "facade", "purchased" and, when an unpurchased template
    /// exists or the room is 7, "unpurchased". Purchased and unpurchased models are tinted through
    /// the room's materials; the facade is tinted through the global set.
    /// </summary>
    private Dictionary<string, GameObject> BuildRoom(GameObject roomTemplate, RoomData roomData, RoomMaterials materials, int roomIndex)
    {
        var ret = new Dictionary<string, GameObject>();

        //2D-Objects
        Transform roomTransform = roomTemplate.transform.Find("2D");

        // Facade
        GameObject facadeInstance = Spawn2DUI(roomTransform, roomData.FacadeTemplate);
        ret["facade"] = facadeInstance;
        // Put facade behind the room UI, but in front of the rest.
        Transform roomUINode = roomTransform.Find("RoomUI");
        facadeInstance.transform.SetSiblingIndex(roomUINode.GetSiblingIndex());
        m_globalMaterials.AddInTransform(facadeInstance);

        Canvas canvas = facadeInstance.GetComponent<Canvas>();
        if (canvas != null)
        {
            canvas.overrideSorting = true;
        }

        if (canvas != null)
        {
            canvas.overrideSorting = true;
        }

        // Purchase state
        Spawn2DUI(roomTransform, m_data.PurchasedTemplate);
        // These purchase-state UI objects are neither returned nor tinted.
        Spawn2DUI(roomTransform, m_data.UnPurchasedTemplate);

        // 3D Objects
        Transform container = roomTemplate.transform.Find("3D");

        // Spawn Darkenator
        GameObject darkenatorObject = null;
        if (roomIndex == 7 && m_data.RoofDarkenatorTemplate != null)
            darkenatorObject = m_data.RoofDarkenatorTemplate;
        else
            darkenatorObject = m_data.RoomDarkenatorTemplate;
        // resetPosition false keeps the darkenator template's own local position.
        Spawn3DChild(container, darkenatorObject, false);

        // Garbage floors

        GameObject purchased = Spawn3DChild(container, roomData.RoomTemplate);
        ret["purchased"] = purchased;
        materials.AddInTransform(purchased);

        // Try spawn faction visual monobehaviour template, to set up clamping. Bit jank, but fine.
        FactionVisualElement fcm = purchased.GetComponentInChildren<FactionVisualElement>();
        if (fcm != null)
            fcm.SetRoomId(roomIndex);
        
        // Only want to backup roof animators -- rooms will play at same time ever, so just keep
        // an eye on this in the long run, I guess. An easy optimisation for now.
        if (roomIndex != 7)
        {
            Animator[] animators = container.GetComponentsInChildren<Animator>();
            for (int j = 0; j < animators.Length; j++)
            {
                animators[j].cullingMode = AnimatorCullingMode.CullCompletely;
            }
        }


        if (roomData.UnpurchasedRoomTepmlate != null)
        {
            GameObject unpurchased = Spawn3DChild(container, roomData.UnpurchasedRoomTepmlate);
            ret["unpurchased"] = unpurchased;
            materials.AddInTransform(unpurchased);
            // Registered with the materials before being deactivated, because
            // GetComponentsInChildren skips inactive objects.
            unpurchased.SetActive(false);
        }
        if (roomIndex == 7)
        {
            // RoofInstantiator will manage facade + roof + unpurchased/purchased stuff, but only needs access to
            // certain things, and vice-a-versa.
            purchased.GetComponent<RoofInstantiator>().Initialize(this, roomTransform, facadeInstance, roomTemplate.GetComponent<RoomUI>());
            // Both keys point at the purchased object, whose RoofInstantiator handles both states.
            // Any unpurchased instance spawned above stays in the scene, inactive and still
            // tinted.
            ret["purchased"] = purchased;
            ret["unpurchased"] = purchased;
        }
        

        return ret;
    }

    private GameObject Spawn3DChild(Transform parent, GameObject template, bool resetPosition = true)
    {
        GameObject instance = GameObject.Instantiate(template, parent, worldPositionStays: false);

        if (resetPosition)
        {
            instance.transform.localPosition = Vector3.zero;
        }


        return instance;
    }

    private GameObject Spawn2DUI(Transform parent, GameObject template)
    {
        // Unlike Spawn3DChild, this zeroes the offsets so a RectTransform stretches to fill its
        // parent.
        GameObject instance = GameObject.Instantiate(template, parent);
        instance.transform.localPosition = Vector3.zero;
        RectTransform rectTransform = instance.transform as RectTransform;
        if (rectTransform != null)
        {
            rectTransform.sizeDelta = Vector2.zero;
            rectTransform.offsetMin = Vector2.zero;
            rectTransform.offsetMax = Vector2.zero;
        }

        return instance;
    }

    private void EmptyContainer(Transform parent)
    {
        int childCount = parent.childCount;
        // Walks backwards so indices stay valid even if a child leaves the list.
        for (int i = childCount - 1; i >= 0; i--)
        {
            Destroy(parent.GetChild(i).gameObject);
        }
    }
#endregion

#region Accessors
#endregion

#region Editor
#endregion
}
