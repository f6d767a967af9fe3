/*
 * Builds mesh data for several submeshes: six parallel vertex-attribute lists grow together
 * through AddVert, while each submesh keeps its own pooled index list filled by AddTriangle or
 * AddUIVertexQuad. Callers size the submesh lists with Clear(n) or SetSubmeshCount, then add
 * vertices and triangles. They may edit vertices in place through PopulateUIVertex and
 * SetUIVertex, and finally copy everything into a Unity Mesh with FillMesh. Index lists return to
 * ListPool when submeshes are dropped, and Dispose returns all lists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MelriLor.UI
{
    // This class is mainly used as an aggregator for Submesh Vertex Data.
    // We intend to support SmartText Submesh. But unity's UI Vertex Helpers define triangle submesh based.
    public class SubmeshVertexHelper : IDisposable
    {
        /// <summary>
        /// One shared helper whose lists persist between uses, so a caller must Clear it before
        /// building.
        /// </summary>
        public static SubmeshVertexHelper SharedInstance = new SubmeshVertexHelper();

        /// <summary>
        /// Defaults used by the three-argument AddVert: a normal of (0,0,-1) and a tangent of
        /// (1,0,0,-1).
        /// </summary>
        private static readonly Vector4 s_defaultTangent = new Vector4(1.0f, 0.0f, 0.0f, -1.0f);
        private static readonly Vector3 s_defaultNormal = Vector3.back;

        List<Vector3> m_positions = ListPool<Vector3>.Get();
        List<Color32> m_colors = ListPool<Color32>.Get();
        List<Vector2> m_uv0S = ListPool<Vector2>.Get();
        List<Vector2> m_uv1S = ListPool<Vector2>.Get();
        List<Vector3> m_normals = ListPool<Vector3>.Get();
        List<Vector4> m_tangents = ListPool<Vector4>.Get();
        /// <summary>
        /// Holds one index list per submesh, each taken from ListPool&lt;int&gt;; this outer list
        /// itself is not pooled.
        /// </summary>
        List<List<int>> m_subIndices = new List<List<int>>();

        public int currentVertCount
        {
            get
            {
                return m_positions.Count;
            }
        }

        public void Clear(int submeshCount = 0)
        {
            m_positions.Clear();
            m_colors.Clear();
            m_uv0S.Clear();
            m_uv1S.Clear();
            m_normals.Clear();
            m_tangents.Clear();

            // Zero returns every submesh index list to the pool; any other count keeps or creates
            // that many lists and empties them.
            if (submeshCount == 0)
            {
                var count = m_subIndices.Count;
                for (var i = 0; i < count; i++)
                {
                    ListPool<int>.Release(m_subIndices[i]);
                }

                m_subIndices.Clear();
            }
            else
            {
                SetSubmeshCount(submeshCount);
            }
        }

        public void Dispose()
        {
            ListPool<Vector3>.Release(m_positions);
            ListPool<Color32>.Release(m_colors);
            ListPool<Vector2>.Release(m_uv0S);
            ListPool<Vector2>.Release(m_uv1S);
            ListPool<Vector3>.Release(m_normals);
            ListPool<Vector4>.Release(m_tangents);

            var count = m_subIndices.Count;
            for (var i = 0; i < count; i++)
            {
                ListPool<int>.Release(m_subIndices[i]);
            }

            // After Dispose the attribute lists are null, so any later call that touches vertices
            // throws.
            m_positions = null;
            m_colors = null;
            m_uv0S = null;
            m_uv1S = null;
            m_normals = null;
            m_tangents = null;
            m_subIndices.Clear();
        }

        public void PopulateUIVertex(ref UIVertex vertex, int i)
        {
            // i must be below currentVertCount, since all six lists are indexed directly.
            vertex.position = m_positions[i];
            vertex.color = m_colors[i];
            vertex.uv0 = m_uv0S[i];
            vertex.uv1 = m_uv1S[i];
            vertex.normal = m_normals[i];
            vertex.tangent = m_tangents[i];
        }

        public void SetUIVertex(UIVertex vertex, int i)
        {
            m_positions[i] = vertex.position;
            m_colors[i] = vertex.color;
            m_uv0S[i] = vertex.uv0;
            m_uv1S[i] = vertex.uv1;
            m_normals[i] = vertex.normal;
            m_tangents[i] = vertex.tangent;
        }

        public void SetSubmeshCount(int count)
        {
            var oldcount = m_subIndices.Count;

            if (oldcount > count)
            {
                // Shrinking releases lists from the end; e.g. going from 3 to 1 releases index 2,
                // then index 1.
                while (oldcount > count)
                {
                    oldcount--;
                    ListPool<int>.Release(m_subIndices[oldcount]);
                    m_subIndices.RemoveAt(oldcount);
                }
            }
            else
            {
                for (; oldcount < count; oldcount++)
                {
                    m_subIndices.Add(ListPool<int>.Get());
                }
            }

            // Every kept list is emptied, so any call, even with the current count, discards
            // existing triangles.
            for (var i = 0; i < count; i++)
            {
                m_subIndices[i].Clear();
            }
        }

        public void AddVert(Vector3 position, Color32 color, Vector2 uv0, Vector2 uv1, Vector3 normal, Vector4 tangent)
        {
            m_positions.Add(position);
            m_colors.Add(color);
            m_uv0S.Add(uv0);
            m_uv1S.Add(uv1);
            m_normals.Add(normal);
            m_tangents.Add(tangent);
        }
        public void AddVert(Vector3 position, Color32 color, Vector2 uv0)
        {
            AddVert(position, color, uv0, Vector2.zero, s_defaultNormal, s_defaultTangent);
        }
        public void AddVert(UIVertex v)
        {
            AddVert(v.position, v.color, v.uv0, v.uv1, v.normal, v.tangent);
        }

        public void AddTriangle(int idx0, int idx1, int idx2, int subMesh)
        {
            // subMesh must already exist through SetSubmeshCount or Clear(n), and the indices
            // refer to vertices added with AddVert.
            var indices = m_subIndices[subMesh];
            indices.Add(idx0);
            indices.Add(idx1);
            indices.Add(idx2);
        }
        public void AddUIVertexQuad(UIVertex[] verts, int subMesh)
        {
            int startIndex = currentVertCount;

            for (int i = 0; i < 4; i++)
            {
                AddVert(verts[i].position, verts[i].color, verts[i].uv0, verts[i].uv1, verts[i].normal, verts[i].tangent);
            }

            // Splits the quad into two triangles; with startIndex 8 they are (8,9,10) and
            // (10,11,8).
            AddTriangle(startIndex, startIndex + 1, startIndex + 2, subMesh);
            AddTriangle(startIndex + 2, startIndex + 3, startIndex, subMesh);
        }

        /// <summary>
        /// Fills the mesh.
        /// </summary>
        /// <param name="mesh">Mesh.</param>
        public void FillMesh(Mesh mesh)
        {
            // The mesh is cleared before the size check, so an oversized helper leaves the mesh
            // empty when the exception is thrown.
            mesh.Clear();

            // Mesh hit the max verts limit. (~65k)
            if (m_positions.Count >= 65000)
            {
                throw new ArgumentException("Mesh can not have more than 65000 verticies");
            }

            mesh.SetVertices(m_positions);
            mesh.SetColors(m_colors);
            mesh.SetUVs(0, m_uv0S);
            mesh.SetUVs(1, m_uv1S);
            mesh.SetNormals(m_normals);
            mesh.SetTangents(m_tangents);
            var submeshCount = m_subIndices.Count;
            // The submesh count is set before SetTriangles, since each index list goes to the
            // submesh at the same position.
            mesh.subMeshCount = submeshCount;
            for (var i = 0; i < submeshCount; i++)
            {
                mesh.SetTriangles(m_subIndices[i], i);
            }
            mesh.RecalculateBounds();
        }
    }
}
