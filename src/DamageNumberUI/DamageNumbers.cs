/*
 * Shows a floating number. Initialize writes the amount as currency text, StartAnimating fires the
 * animator's Play trigger, and the animation calls FinishedAnimating at its end, which raises
 * OnFinished for the owner.
 */
using UnityEngine;
using UnityEngine.UI;
namespace DamageNumberUI
{
    public class DamageNumbers : MonoBehaviour
    {
        [SerializeField]
        private Animator m_animator = null;
        [SerializeField]
        private Text m_text;

        /// <summary>
        /// Starts as an empty delegate, so raising it never needs a null check.
        /// </summary>
        public event System.Action<DamageNumbers> OnFinished = delegate {};

        public void Initialize(int amount)
        {
            m_text.text = NumberFormatterExtensions.CurrencyToString(amount);
        }

        //
        // Animation Callbacks (Do not remove or rename as these methods are linked to animations) 
        //
        public void FinishedAnimating()
        {
            OnFinished(this);
        }
        public void StartAnimating()
        {
            m_animator.SetTrigger("Play");
        }
    }
}
