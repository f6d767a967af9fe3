/*
 * Fade effect variant that adds a slide gap to the fade range of the base SmartTextFadeFX. Every
 * material it returns is recorded, and the SlideGap setter pushes new values to each of them.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MelriLor.UI
{
    [RequireComponent(typeof(SmartText))]
    public class SmartTextSlideFadeFX : SmartTextFadeFX
    {
        [SerializeField]
        private float m_slideGap = 20.0f;
        private int m_slideGapProp;

        public float SlideGap
        {
            get { return m_slideGap; }
            set
            {
                m_slideGap = value;
                for (int i = 0; i < m_material.Count; i++)
                {
                    // Unlike the scale variant, the gap goes to the shader unchanged, without
                    // subtracting 1.
                    m_material[i].SetFloat(m_slideGapProp, m_slideGap);
                }
            }
        }

        protected override void Awake()
        {
            base.Awake();

            // Sets the ID used by SlideGap and GetModifiedMaterial, so Awake has to run before
            // either.
            m_slideGapProp = Shader.PropertyToID("_slideGap");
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
            finalMaterial.SetFloat(m_slideGapProp, m_slideGap);
            m_material.Add(finalMaterial);
            return finalMaterial;
        }
    }
}
