/*
 * Fade effect variant that adds fade-in and fade-out scale factors to the fade range supplied by
 * the base SmartTextFadeFX. GetModifiedMaterial takes a pooled material for the effect shader,
 * fills it from the base material and these values, and records it in m_material so the property
 * setters can update every material already handed out. ModifyMesh and ModifySubMesh walk the
 * glyph quads, give all four corners of a quad one uv1.x value and store each corner's offset from
 * the quad centre in its normal, then call RecalculateFadeRange.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MelriLor.UI
{
    [RequireComponent(typeof(SmartText))]
    public class SmartTextScaleFadeFX : SmartTextFadeFX
    {
        [SerializeField]
        private float m_fadeInScale;
        private int m_fadeInScaleProp;

        [SerializeField]
        private float m_fadeOutScale = 2.0f;
        private int m_fadeOutScaleProp;

        public float FadeInScale //text fading in from big to small
        {
            get { return m_fadeInScale; }
            set
            {
                m_fadeInScale = value;
                for (int i = 0; i < m_material.Count; i++)
                {
                    // The shader property receives the scale minus 1, so the default fade-in scale
                    // 0 is sent as -1 and the fade-out default 2 as 1; GetModifiedMaterial applies
                    // the same offset.
                    m_material[i].SetFloat(m_fadeInScaleProp, m_fadeInScale - 1.0f);
                }
            }
        }

        public float FadeOutScale //text fading out from small to big
        {
            get { return m_fadeOutScale; }
            set
            {
                m_fadeOutScale = value;
                for (int i = 0; i < m_material.Count; i++)
                {
                    m_material[i].SetFloat(m_fadeOutScaleProp, m_fadeOutScale - 1.0f);
                }
            }
        }

        protected override void Awake()
        {
            base.Awake();

            // Property IDs are set only here, so the setters and GetModifiedMaterial depend on
            // Awake having run first.
            m_fadeInScaleProp = Shader.PropertyToID("_fadeInScale");
            m_fadeOutScaleProp = Shader.PropertyToID("_fadeOutScale");
        }

        public override Material GetModifiedMaterial(Material baseMaterial)
        {
            if (!IsActive() || m_shaderFX == null)
            {
                return baseMaterial;
            }

            var finalMaterial = MaterialPool.Get(m_shaderFX);
            finalMaterial.CopyPropertiesFromMaterial(baseMaterial);
            finalMaterial.SetVector(m_fadeRangeProp, m_fadeRange);
            finalMaterial.SetFloat(m_fadeInScaleProp, m_fadeInScale - 1.0f);
            finalMaterial.SetFloat(m_fadeOutScaleProp, m_fadeOutScale - 1.0f);
            // Every material returned is added here, so later FadeInScale and FadeOutScale changes
            // reach it too.
            m_material.Add(finalMaterial);
            return finalMaterial;
        }

        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive())
            {
                return;
            }

            // Holds the reciprocal of the character count, not the count: with 10 characters, a
            // quad whose first uv1.x is 3 ends up with 0.3.
            float characterCount = 1.0f / m_text.cachedSmartTextGenerator.CharacterCount;

            UIVertex vert1 = new UIVertex();
            UIVertex vert2 = new UIVertex();
            UIVertex vert3 = new UIVertex();
            UIVertex vert4 = new UIVertex();

            // Steps four vertices at a time, so each glyph is expected to be one quad of
            // consecutive vertices.
            for (int index = 0; index < vh.currentVertCount; index += 4)
            {
                vh.PopulateUIVertex(ref vert1, index);
                vh.PopulateUIVertex(ref vert2, index + 1);
                vh.PopulateUIVertex(ref vert3, index + 2);
                vh.PopulateUIVertex(ref vert4, index + 3);

                float uv1x = vert1.uv1.x;
                uv1x *= characterCount;

                vert1.uv1.x = uv1x; vert2.uv1.x = uv1x; vert3.uv1.x = uv1x; vert4.uv1.x = uv1x;

                // Each normal becomes the corner's offset from the quad centre; e.g. corners at x
                // 0 and 10 give centre 5 and offsets -5 and +5.
                Vector3 vertsCenter = (vert1.position + vert2.position + vert3.position + vert4.position) * 0.25f;

                vert1.normal = vert1.position - vertsCenter;
                vert2.normal = vert2.position - vertsCenter;
                vert3.normal = vert3.position - vertsCenter;
                vert4.normal = vert4.position - vertsCenter;

                vh.SetUIVertex(vert1, index);
                vh.SetUIVertex(vert2, index + 1);
                vh.SetUIVertex(vert3, index + 2);
                vh.SetUIVertex(vert4, index + 3);
            }

            RecalculateFadeRange();
        }

        public override void ModifySubMesh(SubmeshVertexHelper vh)
        {
            if (!IsActive())
            {
                return;
            }

            // Same per-quad rewrite as ModifyMesh, applied to the vertices of a
            // SubmeshVertexHelper.
            float characterCount = 1.0f / m_text.cachedSmartTextGenerator.CharacterCount;

            UIVertex vert1 = new UIVertex();
            UIVertex vert2 = new UIVertex();
            UIVertex vert3 = new UIVertex();
            UIVertex vert4 = new UIVertex();

            for (int index = 0; index < vh.currentVertCount; index += 4)
            {
                vh.PopulateUIVertex(ref vert1, index);
                vh.PopulateUIVertex(ref vert2, index + 1);
                vh.PopulateUIVertex(ref vert3, index + 2);
                vh.PopulateUIVertex(ref vert4, index + 3);

                float uv1x = vert1.uv1.x;
                uv1x *= characterCount;

                vert1.uv1.x = uv1x; vert2.uv1.x = uv1x; vert3.uv1.x = uv1x; vert4.uv1.x = uv1x;

                Vector3 vertsCenter = (vert1.position + vert2.position + vert3.position + vert4.position) * 0.25f;

                vert1.normal = vert1.position - vertsCenter;
                vert2.normal = vert2.position - vertsCenter;
                vert3.normal = vert3.position - vertsCenter;
                vert4.normal = vert4.position - vertsCenter;

                vh.SetUIVertex(vert1, index);
                vh.SetUIVertex(vert2, index + 1);
                vh.SetUIVertex(vert3, index + 2);
                vh.SetUIVertex(vert4, index + 3);
            }

            RecalculateFadeRange();
        }
    }
}
