// Stand-in for the engine's UI base layer: Canvas, CanvasRenderer, CanvasGroup, UIVertex, fonts and
// text generation settings, RectTransformUtility and driven-rect tracking. Values are held; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }
    public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerLeft = 6, LowerCenter = 7, LowerRight = 8 }
    public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }
    public enum HorizontalWrapMode { Wrap = 0, Overflow = 1 }
    public enum VerticalWrapMode { Truncate = 0, Overflow = 1 }

    [Flags]
    public enum DrivenTransformProperties { None = 0, AnchoredPosition = 6, AnchorMin = 768, AnchorMax = 3072, SizeDeltaX = 4096, SizeDeltaY = 8192 }

    public struct DrivenRectTransformTracker
    {
        public void Add(Object driver, RectTransform rectTransform, DrivenTransformProperties drivenProperties) { }
        public void Clear() { }
    }

    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public float scaleFactor { get; set; } = 1f;
        public bool overrideSorting { get; set; }
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        /// <summary>
        /// Always 0 in this stub, unlike Unity, which gives the sorting layer's position in the
        /// layer order.
        /// </summary>
        public int cachedSortingLayerValue { get { return 0; } }
        /// <summary>
        /// Does nothing in this stub, unlike Unity, where it runs the pending layout and graphic
        /// rebuilds at once; here those run only during FrameLoop.Step.
        /// </summary>
        public static void ForceUpdateCanvases() { }
    }

    public sealed class CanvasRenderer : Component
    {
        readonly List<Material> m_materials = new List<Material>();
        public bool cull { get; set; }
        public int absoluteDepth { get { return 0; } }
        public int materialCount
        {
            get { return m_materials.Count; }
            set { while (m_materials.Count < value) m_materials.Add(null); if (m_materials.Count > value) m_materials.RemoveRange(value, m_materials.Count - value); }
        }
        public void SetMaterial(Material material, int index) { if (index >= materialCount) materialCount = index + 1; m_materials[index] = material; }
        public void SetMesh(Mesh mesh) { }
        public void Clear() { }
    }

    public sealed class CanvasGroup : Behaviour, ICanvasRaycastFilter
    {
        public bool ignoreParentGroups { get; set; }
        /// <summary>
        /// Always true in this stub, unlike Unity, which returns the group's blocksRaycasts
        /// setting.
        /// </summary>
        public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) { return true; }
    }

    public struct UIVertex
    {
        public Vector3 position;
        public Vector3 normal;
        public Vector4 tangent;
        public Color32 color;
        public Vector2 uv0;
        public Vector2 uv1;
        public static UIVertex simpleVert = new UIVertex { position = Vector3.zero, normal = Vector3.back, tangent = new Vector4(1f, 0f, 0f, -1f), color = new Color32(255, 255, 255, 255) };
    }

    public struct CharacterInfo
    {
        public int index;
        public int size;
        public FontStyle style;
        public int advance { get; set; }
        public int minX { get; set; }
        public int maxX { get; set; }
        public int minY { get; set; }
        public int maxY { get; set; }
        public Vector2 uvBottomLeft { get; set; }
        public Vector2 uvBottomRight { get; set; }
        public Vector2 uvTopLeft { get; set; }
        public Vector2 uvTopRight { get; set; }
    }

    public sealed class Font : Object
    {
        public static event Action<Font> textureRebuilt;
        public Material material { get; set; }
        public bool dynamic { get; set; } = true;
        public int fontSize { get; set; } = 16;
        public int ascent { get; set; } = 16;
        public int lineHeight { get; set; } = 19;
        public void RequestCharactersInTexture(string characters, int size, FontStyle style) { }
        /// <summary>
        /// A plain fixed-width font: every glyph is half as wide as its size (a bold one a pixel wider)
        /// and stands on the baseline, three quarters of the size tall.
        /// </summary>
        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size, FontStyle style)
        {
            if (size == 0) size = fontSize;
            int width = size / 2 + ((style & FontStyle.Bold) != 0 ? 1 : 0);
            info = new CharacterInfo { index = ch, size = size, style = style, advance = width, minX = 0, maxX = width, minY = 0, maxY = size * 3 / 4 };
            return true;
        }
    }

    public struct TextGenerationSettings
    {
        public Font font;
        public Color color;
        public int fontSize;
        public float lineSpacing;
        public bool richText;
        public FontStyle fontStyle;
        public TextAnchor textAnchor;
        public bool alignByGeometry;
        public bool resizeTextForBestFit;
        public int resizeTextMinSize;
        public int resizeTextMaxSize;
        public bool updateBounds;
        public VerticalWrapMode verticalOverflow;
        public HorizontalWrapMode horizontalOverflow;
        public Vector2 generationExtents;
        public Vector2 pivot;
    }

    public static class RectTransformUtility
    {
        /// <summary>
        /// The camera is ignored and the point is compared with the world corners as they stand,
        /// unlike Unity, which projects the rectangle through the camera or uses screen space for
        /// an overlay canvas.
        /// </summary>
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            var corners = new Vector3[4];
            rect.GetWorldCorners(corners);
            return screenPoint.x >= corners[0].x && screenPoint.x <= corners[2].x && screenPoint.y >= corners[0].y && screenPoint.y <= corners[2].y;
        }
    }
}
