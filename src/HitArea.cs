/*
 * Acts as a UI raycast target without drawing anything. On enable it caches its nearest active
 * parent Canvas and its CanvasRenderer, and while enabled it is registered with HitAreaRegistry.
 * Its depth, sorting and camera values are read from that cached canvas. Raycast asks every
 * ICanvasRaycastFilter on its own transform and its parents whether a screen point may hit it. Two
 * nested pools supply reusable lists, so these searches don't allocate a new list each time.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public sealed class HitArea : UIBehaviour
{
    private RectTransform m_RectTransform;
    private CanvasRenderer m_CanvasRender;
    private Canvas m_Canvas;
    private ICanvasRaycastFilter m_raycastFilter;

    [SerializeField]
    private bool m_RaycastTarget = true;

    public RectTransform rectTransform
    {
        get { return m_RectTransform ?? (m_RectTransform = GetComponent<RectTransform>()); }
    }

    public Canvas canvas
    {
        get
        {
            // A null cache triggers a fresh search on each access, so a hit area with no active
            // canvas searches its parents every time.
            if (m_Canvas == null)
            {
                CacheCanvas();
            }
            return m_Canvas;
        }
    }

    private void CacheCanvas()
    {
        // Unity's overloaded equality makes a destroyed component compare equal to null, so a
        // destroyed hit area skips the search.
        if (this == null)
        {
            return;
        }

        List<Canvas> parentCanvases = ListPool<Canvas>.Get();
        // Passing false leaves out canvases on inactive objects.
        gameObject.GetComponentsInParent(false, parentCanvases);

        if (parentCanvases.Count > 0)
        {
            // Results run from the nearest canvas outward, so the first active and enabled one
            // wins; if canvases exist but none is active, m_Canvas keeps its previous value.
            foreach (Canvas parentCanvas in parentCanvases)
            {
                if (parentCanvas.isActiveAndEnabled)
                {
                    m_Canvas = parentCanvas;
                    break;
                }
            }
        }
        else
        {
            m_Canvas = null;
        }

        ListPool<Canvas>.Release(parentCanvases);
    }

    public CanvasRenderer canvasRenderer
    {
        get { return m_CanvasRender; }
    }

    private void CacheRenderer()
    {
        m_CanvasRender = GetComponent<CanvasRenderer>();
    }

    public int depth
    {
        // Zero when OnEnable has not found a CanvasRenderer.
        get { return canvasRenderer != null ? canvasRenderer.absoluteDepth : 0; }
    }

    public int realDepth
    {
        get
        {
            if (canvas == null)
            {
                return 0;
            }

            // Shifting by 14 multiplies the sorting order by 16384; for example, sortingOrder 2
            // with layer value 0 and depth 5 gives 32773.
            int sortingOrderDepth = canvas.sortingOrder << 14;
            return canvas.cachedSortingLayerValue + sortingOrderDepth + depth;
        }
    }

    public Camera eventCamera
    {
        get { return canvas == null ? null : canvas.worldCamera; }
    }

    public int sortingLayerID
    {
        get { return canvas == null ? 0 : canvas.sortingLayerID; }
    }

    public int sortingOrder
    {
        get { return canvas == null ? 1000000 : canvas.sortingOrder; }
    }

    public bool raycastTarget
    {
        get { return m_RaycastTarget; }
        set { m_RaycastTarget = value; }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Both caches are refreshed on every enable, before registering, so a reparented hit area
        // picks up its new canvas.
        CacheCanvas();
        CacheRenderer();
        HitAreaRegistry.Instance.Register(this);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        HitAreaRegistry.Instance.Deregister(this);
    }

    public bool Raycast(Vector2 sp, Camera eventCamera)
    {
        if (!gameObject.activeInHierarchy || !isActiveAndEnabled)
        {
            return false;
        }

        bool isValid = true;
        List<Component> components = ListPool<Component>.Get();
        // Once a CanvasGroup with ignoreParentGroups is met, any later CanvasGroup, on this object
        // or further up, is skipped; other filters are still asked.
        bool ignoreParentGroups = false;
        bool continueTraversal = true;
        Transform current = transform;

        while (current != null)
        {
            current.GetComponents(components);

            for (int i = 0; i < components.Count; i++)
            {
                Canvas componentCanvas = components[i] as Canvas;
                // A canvas that overrides sorting ends the walk once this object's own components
                // have been checked.
                if (componentCanvas != null && componentCanvas.overrideSorting)
                {
                    continueTraversal = false;
                }

                ICanvasRaycastFilter filter = components[i] as ICanvasRaycastFilter;
                if (filter == null)
                {
                    continue;
                }

                bool locationValid = true;
                CanvasGroup group = components[i] as CanvasGroup;
                if (group != null)
                {
                    if (!ignoreParentGroups)
                    {
                        if (group.ignoreParentGroups)
                        {
                            ignoreParentGroups = true;
                        }
                        // The group that turns on ignoreParentGroups is itself still consulted.
                        locationValid = filter.IsRaycastLocationValid(sp, eventCamera);
                    }
                }
                else
                {
                    locationValid = filter.IsRaycastLocationValid(sp, eventCamera);
                }

                // A single rejecting filter makes the whole result false and stops the walk.
                if (!locationValid)
                {
                    isValid = false;
                    continueTraversal = false;
                    break;
                }
            }

            current = continueTraversal ? current.parent : null;
        }

        ListPool<Component>.Release(components);
        return isValid;
    }

    /// <summary>
    /// Keeps released objects on a stack and creates a new one only when the stack is empty;
    /// countAll counts every object it has created.
    /// </summary>
    private class ObjectPool<T> where T : new()
    {
        private readonly UnityAction<T> m_ActionOnGet;
        private readonly UnityAction<T> m_ActionOnRelease;
        private readonly Stack<T> m_Stack = new Stack<T>();

        public ObjectPool(UnityAction<T> actionOnGet, UnityAction<T> actionOnRelease)
        {
            m_ActionOnGet = actionOnGet;
            m_ActionOnRelease = actionOnRelease;
        }

        public int countAll { get; private set; }

        public int countActive { get { return countAll - countInactive; } }

        public int countInactive { get { return m_Stack.Count; } }

        public T Get()
        {
            T element;
            if (m_Stack.Count == 0)
            {
                element = new T();
                countAll++;
            }
            else
            {
                element = m_Stack.Pop();
            }

            if (m_ActionOnGet != null)
            {
                m_ActionOnGet(element);
            }
            return element;
        }

        public void Release(T element)
        {
            // Only the top of the stack is compared, so this catches an element released twice in
            // a row; the element is pushed either way.
            if (m_Stack.Count > 0 && ReferenceEquals(m_Stack.Peek(), element))
            {
                Debug.LogError("Internal error. Trying to destroy object that is already released to pool.");
            }

            if (m_ActionOnRelease != null)
            {
                m_ActionOnRelease(element);
            }
            m_Stack.Push(element);
        }
    }

    private static class ListPool<T>
    {
        /// <summary>
        /// Each released list is cleared before it goes back on the stack, so Get hands out empty
        /// lists.
        /// </summary>
        private static readonly ObjectPool<List<T>> s_ListPool = new ObjectPool<List<T>>(null, list => list.Clear());

        public static List<T> Get()
        {
            return s_ListPool.Get();
        }

        public static void Release(List<T> toRelease)
        {
            s_ListPool.Release(toRelease);
        }
    }
}
