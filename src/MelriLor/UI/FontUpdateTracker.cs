/*
 * Keeps, per Font, the SmartText objects that use it and calls FontTextureChanged on each of them
 * when Unity reports that font's texture was rebuilt. One static handler on Font.textureRebuilt
 * serves every font; it is attached when the first font entry appears and detached when the last
 * one is removed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MelriLor.UI
{
    public static class FontUpdateTracker
    {
        private static Dictionary<Font, List<SmartText>> m_Tracked = new Dictionary<Font, List<SmartText>>();

        public static void TrackText(SmartText t)
        {
            if (t.font == null)
                return;

            List<SmartText> arr;
            m_Tracked.TryGetValue(t.font, out arr);
            if (arr == null)
            {
                // Only the first font entry attaches the handler, so it is subscribed once however
                // many fonts are tracked.
                if (m_Tracked.Count == 0)
                    Font.textureRebuilt += RebuildForFont;

                arr = new List<SmartText>();
                m_Tracked.Add(t.font, arr);
            }
            if (!arr.Contains(t))
                arr.Add(t);
        }

        private static void RebuildForFont(Font f)
        {
            List<SmartText> texts;
            m_Tracked.TryGetValue(f, out texts);
            if (texts == null)
                return;

            for (int i = 0; i < texts.Count; i++)
                texts[i].FontTextureChanged();
        }

        public static void UntrackText(SmartText t)
        {
            // The lookup uses the text's current font, so a text has to be untracked under the
            // same font it was tracked with.
            if (t.font == null)
                return;

            List<SmartText> texts;
            m_Tracked.TryGetValue(t.font, out texts);
            if (texts == null)
                return;

            texts.Remove(t);

            if (texts.Count == 0)
            {
                m_Tracked.Remove(t.font);

                if (m_Tracked.Count == 0)
                    Font.textureRebuilt -= RebuildForFont;
            }
        }
    }
}
