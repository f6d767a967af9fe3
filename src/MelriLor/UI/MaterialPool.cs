/*
 * Reuses Material instances per shader. Release pushes a material onto a stack keyed by its shader
 * and creates that stack the first time the shader is seen. Get pops from the matching stack and
 * builds a new Material when the stack is empty or no stack exists.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Events;

namespace MelriLor.UI
{
    public static class MaterialPool
    {
        private static readonly Dictionary<Shader, Stack<Material>>
            s_materialPoolDictionary
                = new Dictionary<Shader, Stack<Material>>();

        public static Material Get(Shader shader)
        {
            Stack<Material> pool;
            if (s_materialPoolDictionary.TryGetValue(shader, out pool))
            {
                while (pool.Count > 0)
                {
                    var material = pool.Pop();
                    // A Unity object destroyed while it sat in the pool compares equal to null, so
                    // such entries are discarded and popping goes on.
                    if (material != null)
                        return material;
                }
                return new Material(shader);
            }
            return new Material(shader);
        }

        public static void Release(Material material)
        {
            Stack<Material> pool;
            if (!s_materialPoolDictionary.TryGetValue(material.shader,
                    out pool))
            {
                pool = new Stack<Material>();
                s_materialPoolDictionary.Add(material.shader, pool);
            }
            pool.Push(material);
        }
    }
}
