// Stand-in for the engine's graphics types: textures, sprites, materials, shaders, meshes, cameras,
// renderers, particles and sorting groups. They hold their values; nothing is drawn.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }
    public enum SpritePackingMode { Tight = 0, Rectangle = 1 }
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { this.width = width; this.height = height; }
        /// <summary>
        /// SetPixels, ReadPixels and Apply do nothing here, so a Texture2D keeps no pixels, unlike
        /// Unity.
        /// </summary>
        public void SetPixels(Color[] colors) { }
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void Apply() { }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
        public static RenderTexture active { get; set; }
    }

    public static class ImageConversion
    {
        /// <summary>
        /// Always an empty array here, while Unity returns the texture encoded as PNG bytes.
        /// </summary>
        public static byte[] EncodeToPNG(Texture2D tex) { return new byte[0]; }
    }

    /// <summary>Blank art: the whole of a blank square texture, 16 pixels a side.</summary>
    public sealed class Sprite : Object
    {
        const int BlankSize = 16;
        Texture2D m_texture;
        public Texture2D texture { get { return m_texture ?? (m_texture = new Texture2D(BlankSize, BlankSize)); } }
        public Rect rect { get { return new Rect(0, 0, BlankSize, BlankSize); } }
        public Rect textureRect { get { return rect; } }
        public Vector2 textureRectOffset { get { return Vector2.zero; } }
        public bool packed { get { return false; } }
        public SpritePackingMode packingMode { get { return SpritePackingMode.Rectangle; } }
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();

        public static Shader Find(string name)
        {
            Shader s;
            // Any name yields a shader here, made on first use or again after the cached one is
            // destroyed, while Unity returns null for a shader it cannot find.
            if (!s_shaders.TryGetValue(name, out s) || !s) s_shaders[name] = s = new Shader { name = name };
            return s;
        }
        public static int PropertyToID(string name)
        {
            int id;
            if (!s_ids.TryGetValue(name, out id)) s_ids[name] = id = s_ids.Count + 1;
            return id;
        }
        public bool isSupported { get { return true; } }
    }

    public class Material : Object
    {
        readonly Dictionary<int, object> m_properties = new Dictionary<int, object>();

        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
        public Material(Material source)
        {
            name = source.name;
            CopyPropertiesFromMaterial(source);
        }
        public Shader shader { get; set; }
        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }
        public bool HasProperty(string name) { return m_properties.ContainsKey(Shader.PropertyToID(name)); }
        public void SetFloat(int nameID, float value) { m_properties[nameID] = value; }
        public void SetColor(string name, Color value) { m_properties[Shader.PropertyToID(name)] = value; }
        public void SetVector(int nameID, Vector4 value) { m_properties[nameID] = value; }
        public void CopyPropertiesFromMaterial(Material mat)
        {
            shader = mat.shader;
            color = mat.color;
            mainTexture = mat.mainTexture;
            foreach (var p in mat.m_properties) m_properties[p.Key] = p.Value;
        }
    }

    public sealed class MaterialPropertyBlock
    {
        public void SetFloat(string name, float value) { }
    }

    public sealed class Mesh : Object
    {
        public int subMeshCount { get; set; } = 1;
        /// <summary>
        /// A mesh stores no geometry in this stub, because Clear and these setters do nothing.
        /// </summary>
        public void Clear() { }
        public void SetVertices(List<Vector3> inVertices) { }
        public void SetNormals(List<Vector3> inNormals) { }
        public void SetTangents(List<Vector4> inTangents) { }
        public void SetColors(List<Color32> inColors) { }
        public void SetUVs(int channel, List<Vector2> uvs) { }
        public void SetTriangles(List<int> triangles, int submesh) { }
        public void RecalculateBounds() { }
    }

    public sealed class Camera : Behaviour
    {
        public static Camera main { get { return FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera")); } }
        public float aspect { get; set; } = (float)Screen.width / Screen.height;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float fieldOfView { get; set; } = 60f;
        public RenderTexture targetTexture { get; set; }
        /// <summary>
        /// The screen point is ignored here, so the ray always starts at the camera and runs along
        /// its forward axis, unlike Unity, which aims it through that pixel.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 pos) { return new Ray(transform.position, transform.forward); }
        public Vector3 ScreenToViewportPoint(Vector3 position) { return new Vector3(position.x / Screen.width, position.y / Screen.height, position.z); }
        /// <summary>
        /// Always zero here, unlike Unity, which projects the point through the camera.
        /// </summary>
        public Vector3 WorldToViewportPoint(Vector3 position) { return Vector3.zero; }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public void GetPropertyBlock(MaterialPropertyBlock dest) { }
        public void SetPropertyBlock(MaterialPropertyBlock properties) { }
    }

    public sealed class SpriteRenderer : Renderer { }
    public sealed class ParticleSystemRenderer : Renderer { }

    public enum ParticleSystemSimulationSpace { Local = 0, World = 1, Custom = 2 }

    public sealed class ParticleSystem : Component
    {
        ParticleSystemSimulationSpace m_simulationSpace;
        Transform m_customSimulationSpace;
        public MainModule main { get { return new MainModule(this); } }

        public struct MainModule
        {
            readonly ParticleSystem m_system;
            internal MainModule(ParticleSystem system) { m_system = system; }
            public ParticleSystemSimulationSpace simulationSpace { get { return m_system.m_simulationSpace; } set { m_system.m_simulationSpace = value; } }
            public Transform customSimulationSpace { get { return m_system.m_customSimulationSpace; } set { m_system.m_customSimulationSpace = value; } }
        }
    }

    public static class Gizmos
    {
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }

    public static class ScreenCapture
    {
        public static void CaptureScreenshot(string filename, int superSize) { }
    }
}

namespace UnityEngine.Rendering
{
    public sealed class SortingGroup : Behaviour
    {
        public string sortingLayerName { get; set; } = "Default";
        public int sortingOrder { get; set; }
    }
}
