/*
 * Lays out rich text with inline sprite images as UI geometry: four vertices per glyph in Verts
 * and one ImageRect per image in Images. Each public entry point first passes text, settings and
 * image set to HandleTextAndSettingsChanged, which stores them, reparses tags and clears both
 * caches on any change. GetPreferredWidth and GetPreferredHeight measure through
 * CalculateDimension, while Populate picks a font size, walks lines through TextWalker or
 * TextWalkerWordWrap and hands each line to DrawLine. Both walkers read characters through
 * GetNextChar, which applies tags to a style stack, and keep their cursor and buffers in static
 * fields shared by all instances and reset at the start of each walk.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

namespace MelriLor.UI
{
    public class SmartTextGenerator
    {
        /// <summary>
        /// One entry of the style stack: the font style, pixel size and color in force at a point
        /// in the text. Because it is a struct, UpdateStyle edits a copy of the top entry and
        /// pushes that copy, leaving the entry below untouched for the matching closing tag to
        /// return to.
        /// </summary>
        private struct Style
        {
            public FontStyle FontStyle;
            public int FontSize;
            public Color Color;

            public override string ToString()
            {
                return string.Format("[Style style={0} size={1} color={2}]",
                    FontStyle, FontSize, Color);
            }
        }

        /// <summary>
        /// A laid-out entry of one line: the font's glyph metrics, or for an inline image a
        /// synthetic CharacterInfo whose index is the negated image slot, together with the text
        /// color in force when it was read.
        /// </summary>
        private struct CharData
        {
            public CharacterInfo CharInfo;
            public Color Color;

            public CharData(CharacterInfo charInfo, Color color)
            {
                this.CharInfo = charInfo;
                this.Color = color;
            }
        }

        /// <summary>
        /// Output record for one inline image: the sprite, its mesh placement in the same
        /// coordinate space as Verts, and CharIndex, the running character number it took, which
        /// follows the same numbering as uv1.x on glyph vertices.
        /// </summary>
        public struct ImageRect
        {
            public Sprite Image;
            public InlineImageSet.SpriteMeshInfo MeshInfo;
            public int CharIndex;
        }

        /// <summary>
        /// Inputs from the last call, kept so HandleTextAndSettingsChanged can detect a change;
        /// m_settings is also what the walkers and CalculateBestFitFontSize read during a walk.
        /// </summary>
        private InlineImageSet m_imageSet;
        private TextGenerationSettings m_settings;

        private string m_text;
        /// <summary>
        /// Tags of m_text, refilled in place by SmartTextParser.Parse when rich text is on and left
        /// empty otherwise; GetNextChar and PrepareAllCharactersInTexture walk it by index in list
        /// order.
        /// </summary>
        private List<SmartTextParser.Tag> m_tagList = new List<SmartTextParser.Tag>();

        /// <summary>
        /// Size and geometry are cached separately because measuring and populating are requested
        /// independently; an input change or Invalidate clears both.
        /// </summary>
        private bool m_sizeIsCached;
        private float m_cachedWidth;
        private float m_cachedHeight;

        private bool m_geometryIsCached;
        private List<UIVertex> m_verts;
        private List<ImageRect> m_images;
        /// <summary>
        /// Running count of glyphs and images emitted by DrawLine since Populate last reset it;
        /// exposed as CharacterCount.
        /// </summary>
        private int m_charCount;

        /// <summary>
        /// Style stack for the current walk, taken from StackPool by ResetStyle; its top is the
        /// style applied to the next character read.
        /// </summary>
        private Stack<Style> m_styleStackCache;


        public SmartTextGenerator()
        {
            m_verts = new List<UIVertex>();
            m_images = new List<ImageRect>();
        }

        /// <summary>
        /// Capacity presizes only the vertex list; at four vertices per glyph, a capacity of 400
        /// holds a 100-glyph text without growing.
        /// </summary>
        public SmartTextGenerator(int capacity)
        {
            m_verts = new List<UIVertex>(capacity);
            m_images = new List<ImageRect>();
        }

        /// <summary>
        /// Results of the last Populate; the lists are handed out directly and are cleared and
        /// refilled in place by the next Populate that recomputes.
        /// </summary>
        public IList<UIVertex> Verts
        {
            get { return m_verts; }
        }

        public IList<ImageRect> Images
        {
            get { return m_images; }
        }

        public int CharacterCount
        {
            get { return m_charCount; }
        }

        /// <summary>
        /// Forces the next measurement and the next Populate to recompute even when text, settings
        /// and image set compare equal; the stored inputs and tag list are kept.
        /// </summary>
        public void Invalidate()
        {
            m_sizeIsCached = false;
            m_geometryIsCached = false;
        }

        /// <summary>
        /// Width of the widest line at settings.fontSize with hard breaks only, since
        /// CalculateDimension walks without wrapping and ignores best fit; the value stays cached
        /// until the inputs change.
        /// </summary>
        public float GetPreferredWidth(string text,
            TextGenerationSettings settings, InlineImageSet imageSet)
        {
            // The change check comes first in the || so it always runs and records the new inputs;
            // placed second, it would be skipped whenever the size was already uncached, leaving
            // the stored text and tags stale.
            if (HandleTextAndSettingsChanged(text, settings, imageSet)
                || !m_sizeIsCached)
            {
                CalculateDimension();
            }
            return m_cachedWidth;
        }

        /// <summary>
        /// Height of all lines at settings.fontSize: the first line counts at its own height and
        /// each later line at height times lineSpacing, so three 20-unit lines with lineSpacing 1.5
        /// give 20 + 30 + 30 = 80.
        /// </summary>
        public float GetPreferredHeight(string text,
            TextGenerationSettings settings, InlineImageSet imageSet)
        {
            if (HandleTextAndSettingsChanged(text, settings, imageSet)
                || !m_sizeIsCached)
            {
                CalculateDimension();
            }
            return m_cachedHeight;
        }

        /// <summary>
        /// Vertex template reused for every glyph quad; DrawLine sets only position, uv0, uv1 and
        /// color, so its other fields keep the UIVertex.simpleVert values.
        /// </summary>
        private static UIVertex s_tmpVert = UIVertex.simpleVert;
        /// <summary>
        /// Line and word buffers shared by both walkers; the line buffer is the list each
        /// ProcessLineDelegate receives, and the walker clears it right after the callback returns,
        /// so a callback must be done with it by then.
        /// </summary>
        private static List<CharData> s_lineCharInfoCache
            = new List<CharData>();
        private static List<CharData> s_wordCharInfoCache
            = new List<CharData>();

        /// <summary>
        /// Font lineHeight divided by font fontSize, set at the start of each walk; a style's size
        /// times this gives its line height, so lineHeight 18 at size 16 gives 1.125 and a 32-size
        /// style gets 36.
        /// </summary>
        private static float s_invLineHeightRatio = 1;

        /// <summary>
        /// Emits one line's geometry from the pen position start, a struct copy, so advancing it
        /// leaves the caller's offset untouched. Each entry, image or glyph, advances the pen by
        /// its advance and takes the next m_charCount number.
        /// </summary>
        private void DrawLine(List<CharData> lineCharData, Vector2 start)
        {
            int lineCharCount = lineCharData.Count;
            for (int idx = 0; idx < lineCharCount; idx++)
            {
                CharData charData = lineCharData[idx];
                CharacterInfo charInfo = charData.CharInfo;

                // Walkers store an image as index = -imageSlot, so slot 0 has index 0 and slot 3
                // has -3; index < 1 therefore catches every image, and negating it recovers the
                // slot.
                if (charInfo.index < 1)
                {
                    // inline image

                    InlineImageSet.InlineImageInfo imageInfo
                        = m_imageSet[-charInfo.index];

                    ImageRect rect = new ImageRect();

                    // Colorized images take the text color in force at the image tag; the others
                    // stay white so the sprite keeps its own colors.
                    rect.MeshInfo.Color = imageInfo.Colorize
                        ? charData.Color : Color.white;

                    // GetSpriteMeshInfo fills the mesh info for this font size and returns the
                    // sprite size; the offset is then moved to the pen less pivot times size, so
                    // the sprite's pivot point sits on the pen.
                    Vector2 size = imageInfo.GetSpriteMeshInfo(charInfo.size,
                        ref rect.MeshInfo);
                    rect.MeshInfo.Offset += start
                        - Vector2.Scale(imageInfo.Pivot, size);
                    rect.Image = imageInfo.Image;
                    rect.CharIndex = m_charCount;
                    m_images.Add(rect);
                }
                else
                {
                    // uv1.x carries the running character number on all four vertices of the quad.
                    s_tmpVert.uv1.Set(m_charCount, 0);
                    s_tmpVert.color = charData.Color;

                    // Corners go top-left, top-right, bottom-right, bottom-left, each pairing a
                    // glyph bound with the matching atlas uv corner; the glyph's min and max y are
                    // taken relative to the baseline at start.y.
                    s_tmpVert.position = start
                        + new Vector2(charInfo.minX, charInfo.maxY);
                    s_tmpVert.uv0 = charInfo.uvTopLeft;
                    m_verts.Add(s_tmpVert);

                    s_tmpVert.position = start
                        + new Vector2(charInfo.maxX, charInfo.maxY);
                    s_tmpVert.uv0 = charInfo.uvTopRight;
                    m_verts.Add(s_tmpVert);

                    s_tmpVert.position = start
                        + new Vector2(charInfo.maxX, charInfo.minY);
                    s_tmpVert.uv0 = charInfo.uvBottomRight;
                    m_verts.Add(s_tmpVert);

                    s_tmpVert.position = start
                        + new Vector2(charInfo.minX, charInfo.minY);
                    s_tmpVert.uv0 = charInfo.uvBottomLeft;
                    m_verts.Add(s_tmpVert);
                }

                start.x += charInfo.advance;
                m_charCount++;
            }
        }

        /// <summary>
        /// Rebuilds Verts, Images and CharacterCount unless the inputs are unchanged and geometry
        /// is still cached. Coordinates are relative to the rect's pivot: x starts at the left
        /// edge, y at the first baseline, lines are placed by the horizontal anchor, and the
        /// vertical shift comes after all lines because it depends on total height.
        /// </summary>
        public void Populate(string text,
            TextGenerationSettings settings, InlineImageSet imageSet)
        {
            if (!HandleTextAndSettingsChanged(text, settings, imageSet)
                && m_geometryIsCached)
            {
                return;
            }

            int fontSize = settings.fontSize;
            // With best fit on, the size is derived from m_settings, which
            // HandleTextAndSettingsChanged has just set to settings whenever the two differed.
            if (settings.resizeTextForBestFit)
            {
                fontSize = CalculateBestFitFontSize();
            }

            // Results are cleared only after the cache check, so an unchanged call leaves the
            // previous geometry in place.
            m_verts.Clear();
            m_images.Clear();
            m_charCount = 0;

            int lineCount = 0;
            float totalHeight = 0;
            // Font metrics such as ascent are for the font's own size and are scaled to the chosen
            // size: a size-16 font drawn at 32 gives scale 2.
            float scale = fontSize / (float)settings.font.fontSize;

            // Start y is the first baseline: the top edge, extents.y times (1 - pivot.y) above the
            // pivot, lowered by the scaled ascent. With extents.y 100, pivot.y 0.5, ascent 14 and
            // scale 2, that is 50 - 28 = 22.
            Vector2 offset = new Vector2(0,
                (-settings.font.ascent * scale)
                    + settings.generationExtents.y
                        * (1 - settings.pivot.y));

            // xStart is the left edge relative to the pivot; xAlign maps the anchor column of
            // TextAnchor (left, center, right) to 0, 0.5 and 1, the share of spare width placed
            // before each line.
            float xStart = -settings.generationExtents.x * settings.pivot.x;
            float xAlign = ((int)settings.textAnchor % 3) * 0.5f;

            if (settings.horizontalOverflow == HorizontalWrapMode.Wrap)
            {
                TextWalkerWordWrap(fontSize, (lineCharData, lineWidth, lineHeight) =>
                {
                    // The candidate line counts at lineHeight times lineSpacing, the first line
                    // included; returning false stops the walker, so this line and every later one
                    // are dropped.
                    if (settings.verticalOverflow == VerticalWrapMode.Truncate
                        && totalHeight + lineHeight * m_settings.lineSpacing
                            > settings.generationExtents.y)
                        return false;

                    // The first line keeps the starting baseline and counts at its plain height;
                    // each later line lowers the baseline by its own height times lineSpacing.
                    if (lineCount++ > 0)
                    {
                        totalHeight += lineHeight * settings.lineSpacing;
                        offset.y -= lineHeight * settings.lineSpacing;
                    }
                    else
                    {
                        totalHeight = lineHeight;
                    }

                    // A blank line still takes height but emits nothing, and the alignment below
                    // needs both a first and a last entry.
                    if (lineCharData.Count == 0)
                            return true;

                    // Geometry alignment measures from the first entry's visible left edge to the
                    // last entry's visible right edge instead of from the pen start to the final
                    // advance. For a 100-wide line whose first glyph has minX 2 and whose last has
                    // advance 10 and maxX 8, offset.x becomes -2 and the width 100 - 2 - 2 = 96.
                    if (m_settings.alignByGeometry)
                    {
                        CharData firstCharData = lineCharData[0];
                        // An image's visible left edge is its mesh offset less pivot times size,
                        // found with a throwaway mesh info because DrawLine computes the one it
                        // keeps.
                        if (firstCharData.CharInfo.index < 1)
                        {
                            // inline image

                            InlineImageSet.InlineImageInfo imageInfo
                                = m_imageSet[-firstCharData.CharInfo.index];

                            var meshInfo
                                = new InlineImageSet.SpriteMeshInfo();
                            meshInfo.Color = imageInfo.Colorize
                                ? firstCharData.Color : Color.white;

                            Vector2 size = imageInfo.GetSpriteMeshInfo(
                                firstCharData.CharInfo.size, ref meshInfo);
                            offset.x = -(meshInfo.Offset.x
                                - imageInfo.Pivot.x * size.x);
                            lineWidth += offset.x;
                        }
                        else
                        {
                            offset.x = -firstCharData.CharInfo.minX;
                            lineWidth += offset.x;
                        }

                        int lastCharIdx = lineCharData.Count - 1;
                        CharData lastCharData = lineCharData[lastCharIdx];
                        if (lastCharData.CharInfo.index < 1)
                        {
                            // inline image

                            InlineImageSet.InlineImageInfo imageInfo
                                = m_imageSet[-lastCharData.CharInfo.index];

                            var meshInfo
                                = new InlineImageSet.SpriteMeshInfo();
                            meshInfo.Color = imageInfo.Colorize
                                ? lastCharData.Color : Color.white;

                            Vector2 size = imageInfo.GetSpriteMeshInfo(
                                lastCharData.CharInfo.size, ref meshInfo);
                            // The right edge is the left edge plus the width, and the advance
                            // beyond that edge is taken off the line width.
                            float maxX = meshInfo.Offset.x
                                - imageInfo.Pivot.x * size.x + size.x;
                            lineWidth -= lastCharData.CharInfo.advance - maxX;

                        }
                        else
                        {
                            lineWidth -= lastCharData.CharInfo.advance
                             - lastCharData.CharInfo.maxX;
                        }

                        // Spare width times xAlign is added to the shift and floored to whole
                        // units: with extents.x 200, width 96, xAlign 0.5 and xStart -100,
                        // floor(-100 + 52) = -48, which with the -2 shift gives offset.x -50.
                        offset.x += Mathf.Floor(xStart
                            + (settings.generationExtents.x - lineWidth)
                                * xAlign);
                    }
                    else
                    {
                        // Without geometry alignment the pen width reported by the walker is used
                        // as it stands.
                        offset.x = Mathf.Floor(xStart
                            + (settings.generationExtents.x - lineWidth)
                                * xAlign);
                    }
                    DrawLine(lineCharData, offset);
                    return true;
                });
            }
            else
            {
                // Same line placement as the wrapping branch, fed by TextWalker, which breaks
                // lines only at newline characters.
                TextWalker(fontSize, (lineCharData, lineWidth, lineHeight) =>
                {
                    if (settings.verticalOverflow == VerticalWrapMode.Truncate
                        && totalHeight + lineHeight * m_settings.lineSpacing
                            > settings.generationExtents.y)
                        return false;

                    if (lineCount++ > 0)
                    {
                        totalHeight += lineHeight * m_settings.lineSpacing;
                        offset.y -= lineHeight * m_settings.lineSpacing;
                    }
                    else
                    {
                        totalHeight = lineHeight;
                    }

                    if (lineCharData.Count == 0)
                            return true;

                    if (m_settings.alignByGeometry)
                    {
                        CharData firstCharData = lineCharData[0];
                        if (firstCharData.CharInfo.index < 1)
                        {
                            // inline image

                            InlineImageSet.InlineImageInfo imageInfo
                                = m_imageSet[-firstCharData.CharInfo.index];

                            var meshInfo
                                = new InlineImageSet.SpriteMeshInfo();
                            meshInfo.Color = imageInfo.Colorize
                                ? firstCharData.Color : Color.white;

                            Vector2 size = imageInfo.GetSpriteMeshInfo(
                                firstCharData.CharInfo.size, ref meshInfo);
                            offset.x = -(meshInfo.Offset.x
                                - imageInfo.Pivot.x * size.x);
                            lineWidth += offset.x;
                        }
                        else
                        {
                            offset.x = -firstCharData.CharInfo.minX;
                            lineWidth += offset.x;
                        }

                        int lastCharIdx = lineCharData.Count - 1;
                        CharData lastCharData = lineCharData[lastCharIdx];
                        if (lastCharData.CharInfo.index < 1)
                        {
                            // inline image

                            InlineImageSet.InlineImageInfo imageInfo
                                = m_imageSet[-lastCharData.CharInfo.index];

                            var meshInfo
                                = new InlineImageSet.SpriteMeshInfo();
                            meshInfo.Color = imageInfo.Colorize
                                ? lastCharData.Color : Color.white;

                            Vector2 size = imageInfo.GetSpriteMeshInfo(
                                lastCharData.CharInfo.size, ref meshInfo);
                            float maxX = meshInfo.Offset.x
                                - imageInfo.Pivot.x * size.x + size.x;
                            lineWidth -= lastCharData.CharInfo.advance - maxX;
                        }
                        else
                        {
                            lineWidth -= lastCharData.CharInfo.advance
                             - lastCharData.CharInfo.maxX;
                        }

                        offset.x += Mathf.Floor(xStart
                            + (settings.generationExtents.x - lineWidth)
                                * xAlign);
                    }
                    else
                    {
                        offset.x = Mathf.Floor(xStart
                            + (settings.generationExtents.x - lineWidth)
                                * xAlign);
                    }
                    DrawLine(lineCharData, offset);
                    return true;
                });
            }

            // yAlign maps the anchor row (upper, middle, lower) to 0, 0.5 and 1; upper-anchored
            // text needs no shift because the lines were already placed from the top.
            float yAlign = ((int)settings.textAnchor / 3) * 0.5f;
            if (yAlign > 0)
            {
                // Everything moves down by the spare height plus the scaled ascent weighted by
                // yAlign, all times yAlign: for extents.y 100, totalHeight 40, scaled ascent 28
                // and yAlign 0.5, floor((60 + 14) * 0.5) = 37.
                float yOffset = Mathf.Floor(
                    (settings.generationExtents.y - totalHeight
                    + settings.font.ascent * scale * yAlign) * yAlign);
                // UIVertex and ImageRect are structs, so each entry is copied, adjusted and
                // written back into its list.
                int count = m_verts.Count;
                for (int idx = 0; idx < count; idx++)
                {
                    UIVertex vert = m_verts[idx];
                    vert = m_verts[idx];
                    vert.position.y -= yOffset;
                    m_verts[idx] = vert;
                }
                count = m_images.Count;
                for (int idx = 0; idx < count; idx++)
                {
                    ImageRect rect = m_images[idx];
                    rect.MeshInfo.Offset.y -= yOffset;
                    m_images[idx] = rect;
                }
            }

            // Set last, after the vertical shift, so the cached geometry includes that shift.
            m_geometryIsCached = true;
        }

        /// <summary>
        /// Compares the inputs with the stored ones; on any difference it stores the new ones,
        /// clears both caches and rebuilds m_tagList, then reports whether anything changed so
        /// callers recompute. Without rich text the tag list is emptied, so markup is read as
        /// ordinary characters.
        /// </summary>
        private bool HandleTextAndSettingsChanged(string text,
            TextGenerationSettings settings, InlineImageSet imageSet)
        {
            bool changed = m_text != text || !m_settings.Equals(settings)
                || m_imageSet != imageSet;
            if (changed)
            {
                m_text = text;
                m_settings = settings;
                m_imageSet = imageSet;
                m_sizeIsCached = false;
                m_geometryIsCached = false;

                if (settings.richText)
                {
                    SmartTextParser.Parse(text, m_tagList);
                }
                else
                {
                    m_tagList.Clear();
                }
            }
            return changed;
        }

        /// <summary>
        /// Walks without wrapping at settings.fontSize, keeping the widest line and summing
        /// heights; with no font the walker returns at once, so both values stay 0 yet are marked
        /// as cached.
        /// </summary>
        private void CalculateDimension()
        {
            int lineCount = 0;
            m_cachedWidth = 0;
            m_cachedHeight = 0;

            TextWalker(m_settings.fontSize,
                (lineCharData, lineWidth, lineHeight) =>
                {
                    if (m_cachedWidth < lineWidth)
                        m_cachedWidth = lineWidth;

                    if (lineCount++ > 0)
                        m_cachedHeight += lineHeight * m_settings.lineSpacing;
                    else
                        m_cachedHeight = lineHeight;
                    return true;
                });
            m_sizeIsCached = true;
        }

        /// <summary>
        /// Returns the largest size that fits, capped at resizeTextMaxSize; max is one above that
        /// setting so the search can reach it, and only the upper cap is applied to the result.
        /// </summary>
        private int CalculateBestFitFontSize()
        {
            int fontSize = m_settings.fontSize;

            int min = m_settings.resizeTextMinSize;
            int max = m_settings.resizeTextMaxSize + 1;
            int size = min;

            if (m_settings.horizontalOverflow == HorizontalWrapMode.Overflow)
            {
                int mid = (min + max) / 2;
                // The font size is changed temporarily for CalculateDimension and then restored.
                // That call also overwrites the cached size, so m_sizeIsCached is cleared afterwards.
                m_settings.fontSize = mid;
                CalculateDimension();

                // mid is scaled by the tighter of the width and height ratios: with min 10 and max
                // 40 (mid 25), a measured 200 by 50 inside extents 100 by 100 gives sw 0.5 and sh
                // 2, so 25 * 0.5 = 12.
                float sw = m_settings.generationExtents.x / m_cachedWidth;
                float sh = m_settings.generationExtents.y / m_cachedHeight;

                size = (int)(mid * (sw < sh ? sw : sh));
                m_settings.fontSize = fontSize;
                m_sizeIsCached = false;
                return size < m_settings.resizeTextMaxSize
                    ? size : m_settings.resizeTextMaxSize;
            }

            // Binary search for the largest size whose wrapped height fits extents.y, starting
            // from min as the fallback. With min 10 and max 20 (search 10 to 21), if 15 and 16 fit
            // but 17 and 18 do not, it tries 15, 18, 16 and 17 and ends at 16.
            while (min <= max)
            {
                int lineCount = 0;
                float calHeight = 0;
                int mid = (min + max) / 2;

                // Each trial rewalks the whole text at mid, glyph requests included; only height
                // is compared, since the width is held at extents.x by wrapping.
                TextWalkerWordWrap(mid,
                    (lineCharData, lineWidth, lineHeight) =>
                    {
                        if (lineCount++ > 0)
                            calHeight += lineHeight * m_settings.lineSpacing;
                        else
                            calHeight = lineHeight;
                        return true;
                    });

                if (calHeight > m_settings.generationExtents.y)
                {
                    max = mid - 1;
                }
                else
                {
                    if (mid > size)
                        size = mid;
                    min = mid + 1;
                }
            }
            return size < m_settings.resizeTextMaxSize
                ? size : m_settings.resizeTextMaxSize;
        }

        /// <summary>
        /// Starts a fresh style stack from StackPool holding one base entry with the settings'
        /// style and color at baseFontSize, which is what text outside any tag uses.
        /// </summary>
        private void ResetStyle(int baseFontSize)
        {
            m_styleStackCache = StackPool<Style>.Get();
            var style = new Style();
            style.FontStyle = m_settings.fontStyle;
            style.FontSize = baseFontSize;
            style.Color = m_settings.color;
            m_styleStackCache.Push(style);
        }

        /// <summary>
        /// An opening tag pushes a copy of the top style changed by its type; an opening tag of any
        /// other type pushes an unchanged copy, so its closing tag still has one entry to pop. A
        /// closing tag pops, and other modes leave the stack alone. The base entry stays at the
        /// bottom while closings never outnumber openings.
        /// </summary>
        private void UpdateStyle(SmartTextParser.Tag tag, int baseFontSize)
        {
            if (tag.Mode == SmartTextParser.TagMode.Opening)
            {
                var style = m_styleStackCache.Peek();
                if (tag.Type == SmartTextParser.TagType.Bold)
                {
                    style.FontStyle |= FontStyle.Bold;
                }
                else if (tag.Type == SmartTextParser.TagType.Italic)
                {
                    style.FontStyle |= FontStyle.Italic;
                }
                else if (tag.Type == SmartTextParser.TagType.Scale)
                {
                    // Scale is relative to the base size, not the current one, so nested scale
                    // tags do not compound; the product is truncated, so base 15 with scale 1.5
                    // gives 22, and an unparsable value keeps the inherited size.
                    string attribute
                        = SmartTextParser.GetAttributeValue(
                            m_text, tag.AttributeStart);
                    float scale;
                    if (float.TryParse(attribute, out scale))
                        style.FontSize = (int)(baseFontSize * scale);
                }
                else if (tag.Type == SmartTextParser.TagType.Color)
                {
                    string attribute
                        = SmartTextParser.GetAttributeValue(
                            m_text, tag.AttributeStart);
                    // The attribute is parsed as an HTML color string straight into the copied
                    // style's color.
                    ColorUtility.TryParseHtmlString(attribute, out style.Color);
                }
                m_styleStackCache.Push(style);
            }
            else if (tag.Mode == SmartTextParser.TagMode.Closing)
            {
                m_styleStackCache.Pop();
            }
        }

        /// <summary>
        /// Asks the font to put every glyph the walk will need into its texture, run by run with
        /// each run's size and style, so GetCharacterInfo can find them during the walk; a glyph it
        /// still cannot find is dropped by the walkers. Runs are the text before the first tag and,
        /// after each tag, its content up to the next tag's start.
        /// </summary>
        private void PrepareAllCharactersInTexture(int baseFontSize)
        {
            int nextTagIndex = 0;
            // With no tags, the first run is the whole text.
            int nextTagStart = (nextTagIndex < m_tagList.Count)
                ? m_tagList[0].TagStart : m_text.Length;
            ResetStyle(baseFontSize);

            var style = m_styleStackCache.Peek();
            m_settings.font.RequestCharactersInTexture(
                m_text.Substring(0, nextTagStart),
                style.FontSize, style.FontStyle);

            while (nextTagIndex < m_tagList.Count)
            {
                var tag = m_tagList[nextTagIndex];
                // The next tag's start bounds this tag's run; after the last tag, the run extends
                // to the end of the text.
                if (++nextTagIndex < m_tagList.Count)
                {
                    nextTagStart = m_tagList[nextTagIndex].TagStart;
                }
                else
                {
                    nextTagStart = m_text.Length;
                }

                // The tag's style is applied before the request, so the run is rendered at the
                // tag's size and style.
                UpdateStyle(tag, baseFontSize);

                if (tag.ContentStart < nextTagStart)
                {
                    string text = m_text.Substring(
                            tag.ContentStart, nextTagStart - tag.ContentStart);
                    // Escape tags make GetNextChar return '<' or '>', which are not part of the
                    // run's text, so they are added to the request.
                    if (tag.Type == SmartTextParser.TagType.LessThan)
                    {
                        text += "<";
                    }
                    else if (tag.Type == SmartTextParser.TagType.GreaterThan)
                    {
                        text += ">";
                    }
                    style = m_styleStackCache.Peek();
                    m_settings.font.RequestCharactersInTexture(text,
                        style.FontSize, style.FontStyle);
                }
            }
        }

        /// <summary>
        /// Traversal cursor shared by GetNextChar and the walkers: the next character's index, the
        /// next unprocessed tag, that tag's start (the text length when none remain), and the image
        /// slot from the last image tag, or -1.
        /// </summary>
        private static int s_currChar;
        private static int s_nextTagIndex;
        private static int s_nextTagStart;
        private static int s_lastImageIndex;

        /// <summary>
        /// Rewinds the cursor to the start of the text and the first tag and builds a fresh style
        /// stack, replacing the one PrepareAllCharactersInTexture used.
        /// </summary>
        private void ResetCharTraversal(int baseFontSize)
        {
            s_currChar = 0;
            s_nextTagIndex = 0;
            s_nextTagStart = (s_nextTagIndex < m_tagList.Count)
                ? m_tagList[0].TagStart : m_text.Length;
            ResetStyle(baseFontSize);
        }

        /// <summary>
        /// Returns the next character, or, when the cursor reaches a tag, jumps past its markup to
        /// its content, applies the tag to the style stack and returns a marker: (char)0 for an
        /// image, '&lt;' or '&gt;' for escape tags and '\r' for any other tag, which the walkers
        /// skip. Adjacent tags are handled one per call, since the new position can equal the next
        /// tag's start.
        /// </summary>
        private char GetNextChar(int baseFontSize)
        {
            if (s_currChar == s_nextTagStart)
            {
                var tag = m_tagList[s_nextTagIndex];
                s_currChar = tag.ContentStart;
                if (++s_nextTagIndex < m_tagList.Count)
                {
                    s_nextTagStart = m_tagList[s_nextTagIndex].TagStart;
                }
                else
                {
                    s_nextTagStart = m_text.Length;
                }

                UpdateStyle(tag, baseFontSize);


                if (tag.Type == SmartTextParser.TagType.Image)
                {
                    string name
                        = SmartTextParser.GetAttributeValue(
                            m_text, tag.AttributeStart);
                    // A missing image set or an unknown name yields -1, and the walkers then skip
                    // the image entirely.
                    var imageInfo
                        = m_imageSet == null
                            ? null
                            : m_imageSet.GetByKey(name);
                    s_lastImageIndex = imageInfo == null
                        ? -1 : imageInfo.Index;
                    return (char)0;
                }
                else if (tag.Type == SmartTextParser.TagType.LessThan)
                {
                    return '<';
                }
                else if (tag.Type == SmartTextParser.TagType.GreaterThan)
                {
                    return '>';
                }
                return '\r';
            }
            // A literal '\r' in the text comes back as '\r', so the walkers drop it the same way
            // they drop a tag marker.
            return m_text[s_currChar++];
        }

        /// <summary>
        /// Passes the shared line buffer to the callback. A line of height 0, such as a blank line,
        /// gets the current style's line height instead, so it still takes space: size 20 with
        /// ratio 1.125 gives 22.5.
        /// </summary>
        private bool ProcessLineCallback(
            ProcessLineDelegate processLineCallback,
            float lineWidth, float lineHeight)
        {
            if (lineHeight == 0.0f)
                return processLineCallback(s_lineCharInfoCache,
                    lineWidth, m_styleStackCache.Peek().FontSize
                        * s_invLineHeightRatio);
            return processLineCallback(s_lineCharInfoCache,
                lineWidth, lineHeight);
        }

        /// <summary>
        /// Receives one finished line with its pen width and height; returning false stops the walk
        /// before any further line.
        /// </summary>
        private delegate bool ProcessLineDelegate(List<CharData> lineCharData,
            float lineWidth, float lineHeight);

        /// <summary>
        /// Splits the text into lines only at '\n', measures each entry and hands each line to the
        /// callback; unless a callback stopped the walk, the last line is handed over after the
        /// loop even when empty, so empty text still yields one line at the base height. With no
        /// font it returns without any callback.
        /// </summary>
        private void TextWalker(int baseFontSize,
            ProcessLineDelegate processLineCallback)
        {
            if (m_settings.font == null)
            {
                return;
            }

            PrepareAllCharactersInTexture(baseFontSize);
            ResetCharTraversal(baseFontSize);

            s_invLineHeightRatio = m_settings.font.lineHeight
                    / (float)m_settings.font.fontSize;

            float lineWidth = 0;
            float maxHeight = 0;
            s_lineCharInfoCache.Clear();
            while (s_currChar < m_text.Length)
            {
                char character = GetNextChar(baseFontSize);

                if (character == '\r')
                {
                    // skip
                }
                else if (character == '\n')
                {
                    if (!ProcessLineCallback(processLineCallback,
                            lineWidth, maxHeight))
                        return;
                    s_lineCharInfoCache.Clear();
                    lineWidth = 0;
                    maxHeight = 0;
                }
                else
                {
                    var style = m_styleStackCache.Peek();

                    var charInfo = new UnityEngine.CharacterInfo();
                    // An image gets a synthetic CharacterInfo: its index is the negated image
                    // slot, its size the current font size, and its advance the sprite width
                    // truncated to an integer plus the image's AdvanceOffset.
                    if (character == (char)0)
                    {
                        // inline image
                        if (s_lastImageIndex == -1)
                        {
                            continue;
                        }

                        var imageInfo = m_imageSet[s_lastImageIndex];
                        // Sprites packed with tight packing mode are skipped like unknown images
                        // and take no space.
                        if (imageInfo.Image.packed
                            && imageInfo.Image.packingMode
                                == SpritePackingMode.Tight)
                        {
                            continue;
                        }
                        var w = (int)imageInfo.GetSpriteWidth(
                            style.FontSize);
                        charInfo = new UnityEngine.CharacterInfo();
                        charInfo.index = -s_lastImageIndex;
                        charInfo.size = style.FontSize;
                        charInfo.advance = w + imageInfo.AdvanceOffset;
                    }

                    // The || short-circuits for images, so GetCharacterInfo is not called and the
                    // synthetic info is kept; for a glyph it overwrites charInfo, and a glyph the
                    // font cannot supply is dropped.
                    if (character == (char)0
                        || m_settings.font.GetCharacterInfo(
                            character, out charInfo,
                            style.FontSize, style.FontStyle))
                    {
                        s_lineCharInfoCache.Add(
                            new CharData(charInfo, style.Color));
                        lineWidth += charInfo.advance;

                        // Line height is that of the tallest style on the line, computed as size
                        // times the font's lineHeight ratio.
                        float h = style.FontSize * s_invLineHeightRatio;
                        if (maxHeight < h)
                            maxHeight = h;
                    }
                }
            }

            // The final callback's result is ignored because nothing follows it; the style stack
            // then goes back to StackPool.
            ProcessLineCallback(processLineCallback, lineWidth, maxHeight);
            StackPool<Style>.Release(m_styleStackCache);
        }

        /// <summary>
        /// Wraps lines at extents.x. Characters collect into a word buffer; at each space, tab or
        /// newline the word moves onto the line, or, if it would overflow, the line is flushed and
        /// the word starts the next line. A space or tab is then added as the next word's first
        /// entry, so a word that follows a separator begins with it, and that entry is dropped when
        /// the word opens a new line.
        /// </summary>
        private void TextWalkerWordWrap(int baseFontSize,
            ProcessLineDelegate processLineCallback)
        {
            if (m_settings.font == null)
            {
                return;
            }

            PrepareAllCharactersInTexture(baseFontSize);
            ResetCharTraversal(baseFontSize);

            s_invLineHeightRatio = m_settings.font.lineHeight
                / (float)m_settings.font.fontSize;

            float lineWidth = 0;
            float maxHeightLine = 0;
            float wordWidth = 0;
            float maxHeightWord = 0;

            s_lineCharInfoCache.Clear();
            s_wordCharInfoCache.Clear();

            while (s_currChar < m_text.Length)
            {
                char character = GetNextChar(baseFontSize);

                if (character == '\r')
                {
                    // skip
                } else {
                    if (character == ' '
                        || character == '\t' || character == '\n')
                    {
                        // EoW
                        if (lineWidth + wordWidth > m_settings.generationExtents.x)
                        {
                            // soft wrap --

                            // EoL

                            if (!ProcessLineCallback(processLineCallback,
                                    lineWidth, maxHeightLine))
                                return;

                            s_lineCharInfoCache.Clear();

                            // drop the leading separator
                            wordWidth -= s_wordCharInfoCache[0].CharInfo.advance;
                            for (int idx = 1; idx < s_wordCharInfoCache.Count; idx++ )
                                s_lineCharInfoCache.Add(s_wordCharInfoCache[idx]);

                            lineWidth = wordWidth;
                            maxHeightLine = maxHeightWord;
                        }
                        else
                        {
                            s_lineCharInfoCache.AddRange(s_wordCharInfoCache);
                            lineWidth += wordWidth;
                            if (maxHeightLine < maxHeightWord)
                                maxHeightLine = maxHeightWord;
                        }
                        s_wordCharInfoCache.Clear();
                        wordWidth = 0;
                        maxHeightWord = 0;

                        // The newline itself joins no buffer; continue skips the character
                        // handling below.
                        if (character == '\n')
                        {
                            // hard wrap --

                            // EoL

                            if (!ProcessLineCallback(processLineCallback,
                                    lineWidth, maxHeightLine))
                                return;

                            s_lineCharInfoCache.Clear();

                            lineWidth = 0;
                            maxHeightLine = 0;

                            continue;
                        }
                    }

                    var style = m_styleStackCache.Peek();

                    var charInfo = new UnityEngine.CharacterInfo();
                    if (character == (char)0)
                    {
                        // inline image
                        if (s_lastImageIndex == -1)
                        {
                            continue;
                        }

                        var imageInfo = m_imageSet[s_lastImageIndex];
                        if (imageInfo.Image.packed
                            && imageInfo.Image.packingMode
                                == SpritePackingMode.Tight)
                        {
                            continue;
                        }
                        var w = (int)imageInfo.GetSpriteWidth(
                            style.FontSize);
                        charInfo = new UnityEngine.CharacterInfo();
                        charInfo.index = -s_lastImageIndex;
                        charInfo.size = style.FontSize;
                        charInfo.advance = w + imageInfo.AdvanceOffset;
                    }

                    // As in TextWalker, the || short-circuits for images, so the synthetic info
                    // survives, and a glyph the font cannot supply is dropped.
                    if (character == (char)0
                        || m_settings.font.GetCharacterInfo(
                            character, out charInfo,
                            style.FontSize, style.FontStyle))
                    {
                        // SC

                        if (wordWidth + charInfo.advance
                            > m_settings.generationExtents.x)
                        {
                            // A word that would exceed the width on its own is broken before this
                            // character. If the line already holds text, that text is flushed
                            // first and the word, without its leading separator, becomes its own
                            // line. With extents.x 100 and 30-unit glyphs, a five-letter word at a
                            // line start is flushed as three letters (90) when the fourth arrives.
                            if (lineWidth > 0)
                            {
                                // EoL

                                if (!ProcessLineCallback(processLineCallback,
                                        lineWidth, maxHeightLine))
                                    return;

                                s_lineCharInfoCache.Clear();

                                lineWidth = 0;
                                maxHeightLine = 0;

                                // drop the leading separator
                                wordWidth -= s_wordCharInfoCache[0].CharInfo.advance;
                                for (int idx = 1; idx < s_wordCharInfoCache.Count; idx++)
                                    s_lineCharInfoCache.Add(s_wordCharInfoCache[idx]);
                            }
                            else
                            {
                                // Otherwise the word fills the empty line as it is; either way the
                                // piece is flushed using the word's own width and height.
                                s_lineCharInfoCache.AddRange(s_wordCharInfoCache);
                            }

                            // EoL

                            if (!ProcessLineCallback(processLineCallback,
                                    wordWidth, maxHeightWord))
                                return;

                            s_lineCharInfoCache.Clear();

                            lineWidth = 0;
                            maxHeightLine = 0;

                            s_wordCharInfoCache.Clear();
                            wordWidth = 0;
                            maxHeightWord = 0;
                        }

                        // add character
                        s_wordCharInfoCache.Add(
                            new CharData(charInfo, style.Color));
                        // The character that caused a break starts the new word; spaces and tabs
                        // are added here as well, becoming the next word's first entry.
                        wordWidth += charInfo.advance;

                        float h = style.FontSize * s_invLineHeightRatio;
                        if (maxHeightWord < h)
                            maxHeightWord = h;
                    }
                }
            }

            // EoW

            if (lineWidth + wordWidth > m_settings.generationExtents.x)
            {
                // soft wrap --

                // EoL

                if (!ProcessLineCallback(processLineCallback,
                        lineWidth, maxHeightLine))
                    return;

                s_lineCharInfoCache.Clear();

                // drop the leading separator
                wordWidth -= s_wordCharInfoCache[0].CharInfo.advance;
                for (int idx = 1; idx < s_wordCharInfoCache.Count; idx++)
                    s_lineCharInfoCache.Add(s_wordCharInfoCache[idx]);

                lineWidth = wordWidth;
                maxHeightLine = maxHeightWord;
            }
            else
            {
                s_lineCharInfoCache.AddRange(s_wordCharInfoCache);
                lineWidth += wordWidth;
                if (maxHeightLine < maxHeightWord)
                    maxHeightLine = maxHeightWord;
            }

            // The last word has been placed by the same rule used at separators; the final line is
            // flushed with its result ignored, and the style stack goes back to StackPool.
            ProcessLineCallback(processLineCallback, lineWidth, maxHeightLine);
            StackPool<Style>.Release(m_styleStackCache);
        }
    }
}
