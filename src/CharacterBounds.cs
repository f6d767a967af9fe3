/*
 * Holds a rectangle in the object's local space, given by two serialized corners, and converts it
 * to world space through the transform on every call. Width, height and a Unity Bounds are built
 * from those converted corners. OffsetOfEdgeClosestToEnd uses the same corners to choose a
 * horizontal edge for a move. The gizmo draws the same rectangle while the object is selected.
 */
using UnityEngine;

public sealed class CharacterBounds : MonoBehaviour
{
    [SerializeField] private Vector2 m_boundsMin = new Vector2(-100.0f, 0.0f);
    [SerializeField] private Vector2 m_boundsMax = new Vector2(100.0f, 100.0f);

    public Vector2 WorldMin()
    {
        Vector2 ret = transform.TransformPoint(m_boundsMin);
        return ret;
    }

    public Vector2 WorldMax()
    {
        Vector2 ret = transform.TransformPoint(m_boundsMax);
        return ret;
    }

    public Vector3 WorldMin3d()
    {
        Vector3 ret = transform.TransformPoint(m_boundsMin);
        return ret;
    }

    public Vector3 WorldMax3d()
    {
        Vector3 ret = transform.TransformPoint(m_boundsMax);
        return ret;
    }

    public float GetWidth()
    {
        // This is a plain difference of transformed x values, so a negative x scale that mirrors
        // the corners gives a negative width.
        float distance = WorldMax().x - WorldMin().x;
        return distance;
    }

    public float GetHeight()
    {
        float distance = WorldMax().y - WorldMin().y;
        return distance;
    }

    public Bounds GetBounds()
    {
        Bounds bounds = new Bounds();

        Vector3 worldMin = WorldMin3d();
        Vector3 worldMax = WorldMax3d();

        // Min and Max reorder the corners per axis, so the box stays valid when the transform
        // mirrors them.
        bounds.min = Vector3.Min(worldMin, worldMax);
        bounds.max = Vector3.Max(worldMin, worldMax);

        return bounds;
    }

    public float OffsetOfEdgeClosestToEnd(Vector3 start, Vector3 end)
    {
        float xDelta = end.x - start.x;

        float characterCenter = transform.position.x;
        // Both edges are offsets from the transform's x position, not world coordinates; at unit
        // scale with defaults they are -100 and 100.
        float leftEdge = WorldMin().x - characterCenter;
        float rightEdge = WorldMax().x - characterCenter;

        float ret = 0.0f;
        // The product is positive when the move and the left offset share a sign. With leftEdge
        // -100, moving from x 0 to -5 gives 500 and returns -100; moving to 5 gives -500 and
        // returns rightEdge. A zero move returns rightEdge.
        bool movingRight = (xDelta * leftEdge) > 0.0f;
        
        if (movingRight)
        {
            ret = leftEdge;
        }
        else
        {
            ret = rightEdge;
        }

        return ret;
    }
    
    void OnDrawGizmosSelected ()
    {
        Vector3 bl = new Vector3(m_boundsMin.x, m_boundsMin.y, 0.0f);
        Vector3 tl = new Vector3(m_boundsMin.x, m_boundsMax.y, 0.0f);
        Vector3 tr = new Vector3(m_boundsMax.x, m_boundsMax.y, 0.0f);
        Vector3 br = new Vector3(m_boundsMax.x, m_boundsMin.y, 0.0f);

        bl = transform.TransformPoint(bl);
        tl = transform.TransformPoint(tl);
        tr = transform.TransformPoint(tr);
        br = transform.TransformPoint(br);

        Gizmos.DrawLine(bl, tl);
        Gizmos.DrawLine(tl, tr);
        Gizmos.DrawLine(tr, br);
        Gizmos.DrawLine(br, bl);
    }
}
