/*
 * Lays out a recycled set of child rects inside a scroll view's content so that a few children can
 * stand in for ElementCount elements along one axis, optionally in several lanes per row. SetDirty
 * measures the viewport, gathers the children not ignored by layout, resets their slot assignments
 * and requests a rebuild; Unity's layout pass then calls SetLayoutHorizontal and
 * SetLayoutVertical, which size the content and place the children. Scrolling reaches OnScrolled,
 * which reruns placement along the layout axis and moves children that fall outside the window of
 * visible slots to the other side. Children that change slot are queued and handed to the
 * Populator in the next Update.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using System;

/// <summary>
/// Implementing ILayoutSelfController and ILayoutGroup makes Unity's layout rebuild call
/// SetLayoutHorizontal and SetLayoutVertical here; ExecuteInEditMode lets that happen in the editor
/// as well.
/// </summary>
[AddComponentMenu("Layout/Scroll Rect Content Layout", 141)]
[ExecuteInEditMode]
[RequireComponent(typeof(RectTransform))]
public class ScrollRectContentLayout : MonoBehaviour, ILayoutSelfController, ILayoutGroup
{
    [SerializeField]
    protected RectTransform.Axis m_layoutAxis = RectTransform.Axis.Vertical;
    /// <summary>
    /// This setter and those like it call SetDirty only when the value really changes, which clears
    /// every slot assignment and requests a rebuild.
    /// </summary>
    public RectTransform.Axis LayoutAxis { get { return m_layoutAxis; } set { if (m_layoutAxis != value) { m_layoutAxis = value; SetDirty(); } } }
    [SerializeField]
    protected RectOffset m_padding = new RectOffset();
    public RectOffset Padding { get { return m_padding; } set { SetProperty(ref m_padding, value); } }
    [SerializeField]
    protected float m_spacing = 0;
    public float Spacing { get { return m_spacing; } set { if (m_spacing != value) { m_spacing = value; SetDirty(); } } }
    [SerializeField]
    protected float m_elementSize = 100f;
    /// <summary>
    /// Extent of one element along the layout axis; the pitch between rows is ElementSize plus
    /// Spacing.
    /// </summary>
    public float ElementSize { get { return m_elementSize; } set { if (m_elementSize != value) { m_elementSize = value; SetDirty(); } } }
    [SerializeField]
    protected int m_elementCount = 0;
    /// <summary>
    /// Number of data elements, which can exceed the number of children; the content is sized for
    /// all of them.
    /// </summary>
    public int ElementCount { get { return m_elementCount; } set { if (m_elementCount != value) { m_elementCount = value; SetDirty(); } } }
    [SerializeField]
    protected ScrollRectContentPopulator m_populator;
    /// <summary>
    /// Reruns main-axis placement directly instead of calling SetDirty, so slot assignments are
    /// kept and only children placed or moved by that pass are queued for the new populator.
    /// </summary>
    public ScrollRectContentPopulator Populator
    {
        set
        {
            if (m_populator != value)
            {
                m_populator = value;
                PositionChildrenAlongAxis(LayoutAxis);
            }
        }
        get
        {
            return m_populator;
        }
    }

    [SerializeField]
    private bool m_minimalLayout;
    /// <summary>
    /// When true, cross-axis placement is skipped and children are moved by localPosition without
    /// being resized; setting it does not mark the layout dirty.
    /// </summary>
    public bool MinimalLayout
    {
        get
        {
            return m_minimalLayout;
        }
        set
        {
            m_minimalLayout = value;
        }
    }

    /// <summary>
    /// Content position along the layout axis, read from localPosition; placement uses it to decide
    /// which slots are in view.
    /// </summary>
    private float m_viewMin;
    private float m_viewMax;
    /// <summary>
    /// Bounding size of the viewport measured in SetDirty; it keeps its last value when no scroll
    /// rect is found.
    /// </summary>
    private Vector2 m_viewSize;

    [NonSerialized]
    private RectTransform m_rect;

    private RectTransform Rect
    {
        get
        {
            if (m_rect == null)
            {
                m_rect = GetComponent<RectTransform>();
            }
            return m_rect;
        }
    }

    [SerializeField]
    private SproingyScrollRect m_scrollRect;
    /// <summary>
    /// Returns the serialized reference, or searches this object and its ancestors once a parent
    /// exists, caching the result; OnTransformParentChanged clears the cache.
    /// </summary>
    private SproingyScrollRect ScrollRect
    {
        get
        {
            if(m_scrollRect != null)
            {
                return m_scrollRect;
            }

            if(transform.parent != null)
            {
                m_scrollRect = transform.GetComponentInParent<SproingyScrollRect>();
            }

            return m_scrollRect;
        }
    }  

    [NonSerialized]
    private List<RectTransform> m_rectChildren = new List<RectTransform>();

    [NonSerialized]
    private int m_prevStartIndex = 0;
    /// <summary>
    /// Element index shown by each entry of m_rectChildren, or -1 when not yet assigned; rebuilt to
    /// all -1 by SetDirty.
    /// </summary>
    [NonSerialized]
    private int[] m_childLayout;

    protected virtual void OnEnable()
    {
        // Lane arithmetic divides by m_numLanes, so values below one are raised to one.
        if(m_numLanes <= 0)
        {
            m_numLanes = 1;
        }

        // SetDirty runs first so the ScrollRect lookup inside it can fill m_scrollRect from an
        // ancestor before the listener is attached below.
        SetDirty();

        if(m_scrollRect != null)
        {
            m_scrollRect.onValueChanged.AddListener(OnScrolled);
        }
    }

    protected virtual void OnDisable()
    {
        if(m_scrollRect != null)
        {
            m_scrollRect.onValueChanged.RemoveListener(OnScrolled);
        }

        // Releases every property this component drives, so the children become editable again,
        // and asks for the layout to be rebuilt.
        m_Tracker.Clear();
        LayoutRebuilder.MarkLayoutForRebuild(Rect);
    }

    protected void OnRectTransformDimensionsChange()
    {
        SetDirty();
    }

    protected virtual void OnTransformParentChanged()
    {
        // The cached scroll rect may belong to the old parent chain, so it is dropped and looked
        // up again.
        m_scrollRect = null;
        SetDirty();
    }

    protected virtual void OnTransformChildrenChanged()
    {
        SetDirty();
    }

    /// <summary>
    /// A child paired with the element index it must be filled with.
    /// </summary>
    private struct GameObjectIndexPair
    {
        public GameObject GameObject;
        public int Index;

        public GameObjectIndexPair(GameObject gameObject, int index)
        {
            GameObject = gameObject;
            Index = index;
        }
    }

    /// <summary>
    /// Filled during placement and drained in Update.
    /// </summary>
    private List<GameObjectIndexPair> m_children2Populate = new List<GameObjectIndexPair>();

    protected void Update()
    {
        // Each queued entry is populated in order and the list is then cleared; a child queued
        // twice before the flush is populated twice, and the later index wins.
        if(m_children2Populate.Count > 0)
        {
            for(int a = 0; a < m_children2Populate.Count; ++a)
            {
                PopulateChild(m_children2Populate[a].GameObject, m_children2Populate[a].Index);
            }
            m_children2Populate.Clear();
        }
    }

    /// <summary>
    /// Refills every child with its current element index without moving it; children still at -1
    /// are skipped by PopulateChild, and m_childLayout must already have been built by SetDirty.
    /// </summary>
    public void Repopulate()
    {
        if(Populator == null)
        {
            return;
        }

        for(int a=0; a<m_rectChildren.Count; ++a)
        {
            PopulateChild(m_rectChildren[a].gameObject, m_childLayout[a]);
        }
    }

    /// <summary>
    /// Scrolls so the slot of index sits at the centre of the view. Example, vertical with top
    /// padding 0, ElementSize 100, Spacing 0, index 5 and a 400-high view: slotMinPos 500, maxPos
    /// 200 - 50 = 150, newPos 350, clamped between 0 and content height minus view height.
    /// Horizontal content is moved to negative x to reveal later items. An index at or past the
    /// last element, or any index when ElementCount is 0, goes straight to normalizedPosition (1,
    /// 0).
    /// </summary>
    public void JumpToIndex(int index)
    {
        if(index >= (ElementCount - 1))
        {
            ScrollRect.normalizedPosition = new Vector3(1.0f, 0.0f);
        }
        else
        {
            bool horizontal = LayoutAxis == RectTransform.Axis.Horizontal;
            float slotSize = ElementSize + Spacing;
            float slotMinPos = horizontal ? Padding.left : Padding.top;
            slotMinPos += slotSize * index;

            float maxPos = (horizontal ? m_viewSize.x : m_viewSize.y) * 0.5f;
            maxPos -= slotSize * 0.5f;

            float maxPosChange = horizontal ? Rect.sizeDelta.x - m_viewSize.x : Rect.sizeDelta.y - m_viewSize.y;

            float newPos = Mathf.Clamp(slotMinPos - maxPos, 0, maxPosChange);
            Vector3 finalPos = Rect.localPosition;
            if (horizontal)
            {
                finalPos.x = -newPos;
            }
            else
            {
                finalPos.y = newPos;
            }
            Rect.localPosition = finalPos;
        }

        // Every child is forced back to -1 so the following pass reassigns and repopulates all of
        // them from the new position.
        for(int a = 0; a < m_childLayout.Length; ++a)
        {
            m_childLayout[a] = -1;
        }
        OnScrolled(Rect.anchoredPosition);
    }

    private int GetLayoutElementCount()
    {
        // Rounds up: with 10 elements in 3 lanes 4 rows are sized, so the leftover element gets
        // its own row.
        int elementCount = (ElementCount + m_numLanes - 1) / m_numLanes;

        return elementCount;
    }

    /// <summary>
    /// Rows times ElementSize, plus Spacing between rows, plus padding on the layout axis. Example:
    /// 10 elements in 3 lanes, size 100, spacing 10, padding 20 in total gives 4 * 100 + 3 * 10 +
    /// 20 = 450.
    /// </summary>
    protected float PreferredSize
    {
        get
        {
            int elementCount = GetLayoutElementCount();

            float size = ElementSize * elementCount;
            size += Spacing * (elementCount - 1);
            size += LayoutAxis == RectTransform.Axis.Horizontal ? Padding.horizontal : Padding.vertical;
            return size;
        }
    }

    /// <summary>
    /// The value argument is ignored; the view range is read from the content's localPosition.
    /// </summary>
    protected void OnScrolled(Vector2 value)
    {
        m_viewMin = LayoutAxis == RectTransform.Axis.Horizontal ? Rect.localPosition.x : Rect.localPosition.y;
        m_viewMax = LayoutAxis == RectTransform.Axis.Horizontal ? Rect.localPosition.x + m_viewSize.x : Rect.localPosition.y + m_viewSize.y;
        PositionChildrenAlongAxis(LayoutAxis);
    }

    protected void ResizeSelfOnAxis(RectTransform.Axis axis)
    {
        // Only the main-axis size is registered as driven, whichever axis is being processed, and
        // only that axis is resized to PreferredSize.
        m_Tracker.Add(this, Rect, LayoutAxis != RectTransform.Axis.Horizontal ? DrivenTransformProperties.SizeDeltaY : DrivenTransformProperties.SizeDeltaX);

        if (axis == LayoutAxis)
        {
            Rect.SetSizeWithCurrentAnchors(LayoutAxis, PreferredSize);
        }
        PositionChildrenAlongAxis(axis);
    }

    /// <summary>
    /// On the cross axis each child is stretched to the viewport extent minus padding, starting at
    /// the leading padding; children beyond ElementCount are pushed to twice that extent. Example:
    /// view width 300, left padding 10 and horizontal padding 20 give width 280 at offset 10, and
    /// extra children go to 560, outside the view.
    /// </summary>
    protected virtual void PositionChildrenAlongAxis(RectTransform.Axis axis)
    {
        int childCount = m_rectChildren.Count;

        // Position along cross axis
        if (axis != LayoutAxis)
        {
            if(m_minimalLayout)
            {
                return;
            }

            float itemOffset = axis == RectTransform.Axis.Horizontal ? m_viewSize.x : m_viewSize.y;
            itemOffset -= axis == RectTransform.Axis.Horizontal ? Padding.horizontal : Padding.vertical;
            float position = axis == RectTransform.Axis.Horizontal ? Padding.left : Padding.top;
            for (int childIndex = 0; childIndex < childCount; ++childIndex)
            {
                if (childIndex >= ElementCount)
                {
                    position = itemOffset * 2.0f;
                }
                PositionChildAlongAxis(axis, m_rectChildren[childIndex], position, itemOffset);
            }
            return;
        }

        // Position along main layout axis

        m_performingLayout = true;

        // While the flag set above is on, SetDirty returns early, so child moves made in this pass
        // do not reset the slot table.
        float slotSize = ElementSize + Spacing;
        float slotBaseOffset = axis == RectTransform.Axis.Horizontal ? Padding.left : Padding.top;
        float slotMaxPos = slotBaseOffset;
        // Vertical content moves to positive y as it scrolls, and the window keeps two rows of
        // margin above the view; horizontal content moves to negative x, so the sign is flipped.
        float maxAuthority;
        if (axis == RectTransform.Axis.Vertical)
        {
            maxAuthority = m_viewMin - slotSize * 2.0f;
        }
        else
        {
            maxAuthority = -m_viewMin;
        }

        int startSlot = 0;
        int endSlot = childCount - 1;

        float newMaxPos = slotMaxPos + slotSize;
        // The window [startSlot, endSlot] always spans childCount slots and advances one row
        // (m_numLanes slots) for each row that ends above maxAuthority, stopping once it reaches
        // the last element. Example: 1 lane, 8 children, 50 elements, slot 100, content y 1000:
        // maxAuthority 800, seven steps, window 7 to 14.
        while (newMaxPos < maxAuthority && (endSlot + 1) < ElementCount)
        {
            slotMaxPos = newMaxPos;
            newMaxPos += slotSize;
            startSlot += m_numLanes;
            endSlot += m_numLanes;
        }

        for (int childIndex = 0; childIndex < childCount; ++childIndex)
        {
            // A fresh child first takes the slot equal to its own index and, when that lies in the
            // window, is placed and queued right away; otherwise it falls through to the wrap step
            // below.
            if(m_childLayout[childIndex] < 0)
            {
                int slotIndex = childIndex;
                m_childLayout[childIndex] = slotIndex;

                if(slotIndex >= startSlot && slotIndex <= endSlot)
                {
                    int section, laneBasedLayoutSlot;
                    SelectLane(slotIndex, m_numLanes, out section, out laneBasedLayoutSlot);

                    // Children in different lanes of one row get the same main-axis offset from
                    // the row index; the lane value is not used here.
                    PositionChildAlongAxis(axis, m_rectChildren[childIndex], slotBaseOffset + laneBasedLayoutSlot * slotSize, ElementSize);
                    m_children2Populate.Add(new GameObjectIndexPair(m_rectChildren[childIndex].gameObject, slotIndex));
                    continue;                   
                }
            }
            
            // Slots only shift by multiples of childCount, so each child's slot keeps its child
            // index modulo childCount and every slot in the window holds exactly one child. A
            // child before the window jumps forward, for example child 3 at slot 3 with window 7
            // to 14 moves to 11; children already inside are neither moved nor repopulated.
            if(m_childLayout[childIndex] < startSlot)
            {
                int childLayoutIndex = m_childLayout[childIndex];
                while(childLayoutIndex < startSlot)
                {
                    childLayoutIndex += childCount;
                }

                m_childLayout[childIndex] = childLayoutIndex;
                int section, laneBasedLayoutSlot;
                SelectLane(childLayoutIndex, m_numLanes, out section, out laneBasedLayoutSlot);
                PositionChildAlongAxis(axis, m_rectChildren[childIndex], slotBaseOffset + laneBasedLayoutSlot * slotSize, ElementSize);
                m_children2Populate.Add(new GameObjectIndexPair(m_rectChildren[childIndex].gameObject, childLayoutIndex));
            }
            else if(m_childLayout[childIndex] > endSlot)
            {
                // The mirror case when scrolling back: with window 7 to 14, child 3 at slot 19
                // drops to 11.
                int childLayoutIndex = m_childLayout[childIndex];
                while (childLayoutIndex > endSlot)
                {
                    childLayoutIndex -= childCount;
                }

                m_childLayout[childIndex] = childLayoutIndex;
                int section, laneBasedLayoutSlot;
                SelectLane(childLayoutIndex, m_numLanes, out section, out laneBasedLayoutSlot);
                PositionChildAlongAxis(axis, m_rectChildren[childIndex], slotBaseOffset + laneBasedLayoutSlot * slotSize, ElementSize);
                m_children2Populate.Add(new GameObjectIndexPair(m_rectChildren[childIndex].gameObject, childLayoutIndex));
            }
        }

        m_performingLayout = false;
    }

    /// <summary>
    /// Splits a flat element index into lane and row. Example: index 7 with 3 lanes gives lane 1,
    /// row 2.
    /// </summary>
    private static void SelectLane(int actualIndex, int numLanes, out int lane, out int laneBasedIndex)
    {
        if(numLanes > 1)
        {
            lane = actualIndex % numLanes;
            laneBasedIndex = actualIndex / numLanes;
        }
        else
        {
            lane = 0;
            laneBasedIndex = actualIndex;
        }
    }

    /// <summary>
    /// In minimal mode only the child's local position on that axis changes and its size is left
    /// alone; otherwise it is anchored to the left or top edge of the parent, inset by pos and
    /// sized to size. A null rect is ignored.
    /// </summary>
    protected void PositionChildAlongAxis(RectTransform.Axis axis, RectTransform rect, float pos, float size)
    {
        if (rect == null)
        {
            return;
        }

        if(m_minimalLayout)
        {
            m_Tracker.Add(this, rect, DrivenTransformProperties.AnchoredPosition | DrivenTransformProperties.AnchorMin | DrivenTransformProperties.AnchorMax);

            Vector3 pos3 = rect.localPosition;
            if (axis == RectTransform.Axis.Horizontal)
            {
                rect.localPosition = new Vector3(pos, pos3.y, pos3.z);
            }
            else
            {
                rect.localPosition = new Vector3(pos3.x, pos, pos3.z);
            }
        }
        else
        {
            m_Tracker.Add(this, rect, DrivenTransformProperties.AnchoredPosition | DrivenTransformProperties.AnchorMin | DrivenTransformProperties.AnchorMax | DrivenTransformProperties.SizeDeltaY | DrivenTransformProperties.SizeDeltaX);
            rect.SetInsetAndSizeFromParentEdge(axis == RectTransform.Axis.Horizontal ? RectTransform.Edge.Left : RectTransform.Edge.Top, pos, size);
        }
    }

    /// <summary>
    /// Negative indices mean the child has no element yet and are ignored, as is any call while no
    /// populator is set.
    /// </summary>
    protected void PopulateChild(GameObject child, int index)
    {
        if(index < 0)
        {
            return;
        }

        if (Populator != null)
        {
            Populator.PopulateChild(child, index);
        }
    }

    protected virtual void SetDirty()
    {
        if (!gameObject.activeInHierarchy && isActiveAndEnabled)
        {
            return;
        }

        // Property changes made by the placement pass itself must not wipe the slot table it is
        // filling.
        if (m_performingLayout)
        {
            return;
        }

        // The viewport size is the bounding box of its four local corners, or of the scroll rect's
        // own rect when no viewport is set.
        if (ScrollRect != null)
        {
            Vector3[] corners = new Vector3[4];
            if(ScrollRect.viewport != null)
            {
                ScrollRect.viewport.GetLocalCorners(corners);
            }
            else
            {
                (ScrollRect.transform as RectTransform).GetLocalCorners(corners);
            }

            Vector2 offsetMin = corners[0];
            Vector2 offsetMax = corners[0];

            for (int j = 1; j < 4; j++)
            {
                offsetMin = Vector2.Min(offsetMin, corners[j]);
                offsetMax = Vector2.Max(offsetMax, corners[j]);
            }

            m_viewSize = offsetMax - offsetMin;
        }

        m_viewMin = LayoutAxis == RectTransform.Axis.Horizontal ? Rect.localPosition.x : Rect.localPosition.y;
        m_viewMax = LayoutAxis == RectTransform.Axis.Horizontal ? Rect.localPosition.x + m_viewSize.x : Rect.localPosition.y + m_viewSize.y;

        m_rectChildren.Clear();

        int numChildren = Rect.childCount;
        for (int childIndex = 0; childIndex < numChildren; ++childIndex)
        {
            RectTransform child = Rect.GetChild(childIndex) as RectTransform;
            if(child == null)
            {
                continue;
            }

            // A child is left out when any of its ILayoutIgnorer components reports ignoreLayout,
            // and it is then never positioned or populated.
            bool ignoreChild = false;
            var ignorers = child.GetComponents<ILayoutIgnorer>();
            for (int j = 0; j < ignorers.Length; j++)
            {
                if (ignorers[j].ignoreLayout)
                {
                    ignoreChild = true;
                    break;
                }
            }
            if (!ignoreChild)
            {
                m_rectChildren.Add(child);
            }
        }

        numChildren = m_rectChildren.Count;
        // A fresh all -1 table makes the next placement pass reassign and repopulate every child.
        m_childLayout = new int[numChildren];

        for (int i = 0; i < numChildren; ++i)
        {
            m_childLayout[i] = -1;
        }

        LayoutRebuilder.MarkLayoutForRebuild(Rect);
    }

    /// <summary>
    /// Compares by Equals and treats two nulls as equal, so SetDirty runs only on a real change.
    /// </summary>
    protected void SetProperty<T>(ref T currentValue, T newValue)
    {
        if ((currentValue == null && newValue == null)
            || (currentValue != null && currentValue.Equals(newValue)))
        {
            return;
        }

        currentValue = newValue;
        SetDirty();
    }

    /// <summary>
    /// Called by the layout rebuild; the tracker is cleared so drives from the previous pass are
    /// released before being registered again.
    /// </summary>
    public virtual void SetLayoutHorizontal()
    {
        m_Tracker.Clear();
        ResizeSelfOnAxis(RectTransform.Axis.Horizontal);
    }

    public virtual void SetLayoutVertical()
    {
        m_Tracker.Clear();
        ResizeSelfOnAxis(RectTransform.Axis.Vertical);
    }

    /// <summary>
    /// Elements placed side by side in one row.
    /// </summary>
    [SerializeField]
    private int m_numLanes = 1;
    private bool m_performingLayout;
    /// <summary>
    /// Records the properties this component drives so the editor shows them as controlled by it.
    /// </summary>
    private DrivenRectTransformTracker m_Tracker;
}
