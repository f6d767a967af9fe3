// Stand-in for the engine's physics: colliders as holders, layer masks, and raycasts that hit nothing.
namespace UnityEngine
{
    public struct LayerMask
    {
        int m_Mask;
        public int value { get { return m_Mask; } set { m_Mask = value; } }
        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
        public static implicit operator LayerMask(int intVal) { return new LayerMask { m_Mask = intVal }; }
    }

    public class Collider : Component { }
    public class BoxCollider : Collider { }
    public class Collider2D : Behaviour { }

    public struct RaycastHit
    {
        public float distance { get; set; }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; set; }
        public float fraction { get; set; }
    }

    public static class Physics
    {
        /// <summary>
        /// Always false with a default hit in this stub, while Unity casts against the scene's
        /// colliders.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) { hitInfo = default(RaycastHit); return false; }
    }

    public static class Physics2D
    {
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask) { return default(RaycastHit2D); }
    }
}
