/*
 * Caches one copy of a source material per texture, creating it on first request with that texture
 * as mainTexture and returning the same copy afterwards. Clear drops all cache entries without
 * destroying the copies.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MelriLor.UI
{
    public static class SharedMaterial
    {
        private static Dictionary<Material, Dictionary<Texture, Material>> s_materialCache = new Dictionary<Material, Dictionary<Texture, Material>>();

        public static Material Get(Material source, Texture texture)
        {
            Material newMat = null;
            Dictionary<Texture, Material> textureCache;
            if (s_materialCache.TryGetValue(source, out textureCache))
            {
                textureCache.TryGetValue(texture, out newMat);
            }

            if (newMat == null)
            {
                newMat = new Material(source);
                newMat.mainTexture = texture;
                if (!s_materialCache.TryGetValue(source, out textureCache))
                {
                    textureCache = new Dictionary<Texture, Material>();
                    s_materialCache.Add(source, textureCache);
                }
                // Uses the indexer rather than Add, since a destroyed cached copy compares equal
                // to null in Unity and is replaced here under its existing key.
                textureCache[texture] = newMat;
            }
            return newMat;
        }

        public static void Clear()
        {
            s_materialCache.Clear();
        }
    }
}
