/*
 * Asset holding a serialized list of inline images, found by key through a dictionary built on
 * first lookup. Each entry scales its sprite by the requested font size over its MatchingFontSize,
 * both for the advance width and for the quad geometry and UVs written into a SpriteMeshInfo.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MelriLor.UI
{
    public class InlineImageSet : ScriptableObject
    {
        [Serializable]
        public class InlineImageInfo
        {
            public string Key;
            public Sprite Image;
            public bool Colorize;
            [NonSerialized]
            public int Index;

            public int MatchingFontSize = 10;
            public Vector2 Pivot = Vector2.zero;
            public int AdvanceOffset = 2;

            public float GetSpriteWidth(int fontSize)
            {
                // The sprite width is scaled by fontSize/MatchingFontSize; e.g. a 20-pixel sprite
                // at font size 15 with MatchingFontSize 10 gives 20*15/10 = 30.
                return Image.rect.width * fontSize / MatchingFontSize;
            }

            public Vector2 GetSpriteMeshInfo(int fontSize, ref SpriteMeshInfo info)
            {
                float scale = (float)fontSize / (float)MatchingFontSize;
                info.Offset = Image.textureRectOffset * scale;
                // UVs are texture pixels times these reciprocals; e.g. a textureRect starting at x
                // 64 in a 256-wide texture gives MinUV.x 0.25.
                Vector2 texInvSize = new Vector2(1f / Image.texture.width, 1f / Image.texture.height);
                Rect texRect = Image.textureRect;
                info.Size = texRect.size * scale;
                info.MinUV = Vector2.Scale(texRect.min, texInvSize);
                info.MaxUV = Vector2.Scale(texRect.max, texInvSize);
                // Returns the scaled sprite rect size, while info.Size holds the scaled
                // textureRect, placed by info.Offset.
                return Image.rect.size * scale;
            }
        }

        /// <summary>
        /// Filled by GetSpriteMeshInfo, which sets every field except Color.
        /// </summary>
        public struct SpriteMeshInfo
        {
            public Vector2 Offset;
            public Vector2 Size;
            public Vector2 MinUV;
            public Vector2 MaxUV;
            public Color Color;
        }

        [SerializeField]
        private InlineImageInfo[] m_InlineImageList;

        private Dictionary<string, InlineImageInfo> m_inlineImageDict;

        public int Count
        {
            get
            {
                return m_InlineImageList.Length;
            }
        }

        public InlineImageInfo this[int index]
        {
            get
            {
                return m_InlineImageList[index];
            }
        }

        private Dictionary<string, InlineImageInfo> InlineImageDict
        {
            get
            {
                if (m_inlineImageDict == null)
                {
                    RebuildDictionary();
                }

                return m_inlineImageDict;
            }
        }

        public InlineImageInfo GetByKey(string key)
        {
            InlineImageInfo result = null;
            InlineImageDict.TryGetValue(key, out result);
            return result;
        }

        public void RebuildDictionary()
        {
            if (m_inlineImageDict == null)
            {
                m_inlineImageDict = new Dictionary<string, InlineImageInfo>();
            }
            m_inlineImageDict.Clear();

            int count = m_InlineImageList.Length;
            for (int i = 0; i < count; i++)
            {
                InlineImageInfo info = m_InlineImageList[i];
                info.Index = i;
                // Index is set on every entry, even skipped ones; empty keys are left out, and for
                // a repeated key the earliest entry wins.
                if (string.IsNullOrEmpty(info.Key) || m_inlineImageDict.ContainsKey(info.Key)) continue;
                m_inlineImageDict.Add(info.Key, info);
            }
        }
    }
}
