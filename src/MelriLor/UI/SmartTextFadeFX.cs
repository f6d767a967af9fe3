using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace MelriLor.UI
{
    /// <summary>
    /// Base of the SmartText fade effects: the text appears and disappears character by character
    /// in a shader. Each glyph's uv1.x is turned into its place in the text (0 for the first, up to
    /// 1), and _fadeRange tells the shader where the two fading edges are:
    /// x..y the fade-in edge, z..w the fade-out edge. Characters before x are faded in, characters
    /// before z faded out again. m_fadeIn and m_fadeOut (0..1, animated) sweep the edges over the
    /// text.
    /// </summary>
    [RequireComponent(typeof(SmartText))]
    public abstract class SmartTextFadeFX : BaseMeshEffect, IMaterialModifier, ISubMeshModifier
    {
        [SerializeField]
        protected Shader m_shaderFX;

        [SerializeField]
        [Range(0.0f, 1.0f)]
        private float m_fadeIn = 1.0f;

        [SerializeField]
        [Range(0.0f, 1.0f)]
        private float m_fadeOut;

        /// <summary>
        /// How many characters each edge spreads over.
        /// </summary>
        [SerializeField]
        private float m_fadeCharacters = 4.0f;

        protected SmartText m_text;
        protected Vector4 m_fadeRange;
        protected int m_fadeRangeProp;

        /// <summary>
        /// Every material handed out since the last reset, so that value changes reach them all.
        /// </summary>
        protected List<Material> m_material = new List<Material>();

        protected override void Awake()
        {
            base.Awake();

            m_text = GetComponent<SmartText>();
            m_fadeRangeProp = Shader.PropertyToID("_fadeRange");
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            ResetGraphic();
        }

        protected override void OnDisable()
        {
            ResetGraphic();
            base.OnDisable();
        }

        /// <summary>
        /// The fade values may be animated, so the range is pushed to the materials every frame.
        /// </summary>
        private void LateUpdate()
        {
            RecalculateFadeRange();
        }

        /// <summary>
        /// Gives the pooled materials back and has the text rebuild its materials and mesh, which
        /// asks this effect for new ones while it is active.
        /// </summary>
        private void ResetGraphic()
        {
            for (int i = 0; i < m_material.Count; i++)
            {
                MaterialPool.Release(m_material[i]);
            }
            m_material.Clear();

            m_text.SetMaterialDirty();
            m_text.SetVerticesDirty();
        }

        public virtual Material GetModifiedMaterial(Material baseMaterial)
        {
            if (!IsActive() || m_shaderFX == null)
            {
                return baseMaterial;
            }

            var finalMaterial = MaterialPool.Get(m_shaderFX);
            finalMaterial.CopyPropertiesFromMaterial(baseMaterial);
            finalMaterial.SetVector(m_fadeRangeProp, m_fadeRange);
            m_material.Add(finalMaterial);
            return finalMaterial;
        }

        /// <summary>
        /// The loop assumes four vertices per glyph quad, stored in order.
        /// </summary>
        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive())
            {
                return;
            }

            float characterCount = 1.0f / m_text.cachedSmartTextGenerator.CharacterCount;

            UIVertex vert = new UIVertex();
            for (int index = 0; index < vh.currentVertCount; index += 4)
            {
                vh.PopulateUIVertex(ref vert, index);
                float uv1x = vert.uv1.x * characterCount;

                for (int corner = 0; corner < 4; corner++)
                {
                    vh.PopulateUIVertex(ref vert, index + corner);
                    vert.uv1.x = uv1x;
                    vh.SetUIVertex(vert, index + corner);
                }
            }

            RecalculateFadeRange();
        }

        /// <summary>
        /// Same steps as ModifyMesh, on the inline-image submeshes.
        /// </summary>
        public virtual void ModifySubMesh(SubmeshVertexHelper vh)
        {
            if (!IsActive())
            {
                return;
            }

            float characterCount = 1.0f / m_text.cachedSmartTextGenerator.CharacterCount;

            UIVertex vert = new UIVertex();
            for (int index = 0; index < vh.currentVertCount; index += 4)
            {
                vh.PopulateUIVertex(ref vert, index);
                float uv1x = vert.uv1.x * characterCount;

                for (int corner = 0; corner < 4; corner++)
                {
                    vh.PopulateUIVertex(ref vert, index + corner);
                    vert.uv1.x = uv1x;
                    vh.SetUIVertex(vert, index + corner);
                }
            }

            RecalculateFadeRange();
        }

        /// <summary>
        /// With 20 characters and an edge of 4, each edge is 0.2 wide and moves from -0.2 (no
        /// character reached) at 0 to 1 (all characters passed) at 1.
        /// </summary>
        protected void RecalculateFadeRange()
        {
            float width = m_fadeCharacters / Mathf.Max(1, m_text.cachedSmartTextGenerator.CharacterCount);
            float fadeInStart = Mathf.Lerp(-width, 1.0f, m_fadeIn);
            float fadeOutStart = Mathf.Lerp(-width, 1.0f, m_fadeOut);
            m_fadeRange = new Vector4(fadeInStart, fadeInStart + width, fadeOutStart, fadeOutStart + width);

            for (int i = 0; i < m_material.Count; i++)
            {
                m_material[i].SetVector(m_fadeRangeProp, m_fadeRange);
            }
        }
    }
}
