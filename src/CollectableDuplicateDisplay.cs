using MelriLor.UI;
using UnityEngine;
using UnityEngine.UI;

//
// Show a count of cart XP
//
public class CollectableDuplicateDisplay : MonoBehaviour
{
    [SerializeField]
    private Text m_countText;

    [SerializeField]
    private Text m_fullCountText;

    [SerializeField]
    private bool m_allowLerp = true;

    [SerializeField]
    private bool m_showFutureValue;

    [SerializeField]
    private GameObject m_fullBarContainer;

    [SerializeField]
    private GameObject m_progressBarContainer;

    [SerializeField]
    private Image m_bar;

    [SerializeField]
    private float m_current = -1;

    private int m_target;

    [SerializeField]
    private int m_max;

    private ICollectable m_collectable;

    private float m_lerpPerSecond;

    [SerializeField]
    private GameObject m_maxButton;

    [SerializeField]
    private GameObject m_progressText;

    [SerializeField]
    private GameObject m_fullFill;

    private const float LERP_SECONDS = 1.0f;

    /// <summary>
    /// Sets the target count, and when a lerp applies, starts the shown value countToLerp below it
    /// so that Update counts up. For example, with 5 duplicates, countToLerp 3, m_showFutureValue
    /// set and the item not owned: target 7, lerp 2, display starts at 5.
    /// </summary>
    public void Initialise(ICollectable collectable, int countToLerp = -1)
    {
        // Compares against the previous collectable and value before the fields below overwrite
        // them.
        bool reRender = m_current != collectable.Duplicates || m_collectable != collectable;

        m_collectable = collectable;

        if (m_showFutureValue && countToLerp > 0)
        {
            m_target = collectable.Duplicates + countToLerp;

            // Not owned yet!
            if (!collectable.IsOwned)
            {
                // For an unowned collectable, one incoming unit is not counted as a duplicate, in
                // both the target and the amount to lerp.
                m_target--;
                countToLerp--;
            }
        }
        else
        {
            m_target = collectable.Duplicates;
        }

        m_current = m_target;
        m_max = collectable.DuplicatesRequiredForNextLevel();

        // The maxed branch never calls ShowValue, so the texts and bar keep whatever they last
        // showed.
        if (collectable.IsLevelMaxed())
        {
            // Special case for maxed stuff, we want to display just text
            if (m_maxButton != null)
            {
                m_maxButton.SetActive(true);
            }

            if (m_progressText != null)
            {
                m_progressText.SetActive(false);
            }

            if (m_fullFill != null)
            {
                m_fullFill.SetActive(false);
            }
        }
        else
        {
            // Have we got an amount of cart to lerp?
            if (countToLerp > 0 && m_allowLerp)
            {
                // The rate closes the whole gap in LERP_SECONDS. A countToLerp of 3 gives 3 per
                // second.
                m_lerpPerSecond = countToLerp / LERP_SECONDS; //Lerp over 1 seconds

                m_current -= countToLerp;

                ShowValue();
            }
            else if (reRender)
            {
                ShowValue();
            }
        }
    }

    public void HideMaxButton()
    {
        if (m_maxButton != null)
        {
            m_maxButton.SetActive(false);
        }

        if (m_progressText != null)
        {
            m_progressText.SetActive(true);
        }
    }

    private void ShowValue()
    {
        // Do not sync these numbers, because the numbers can decrease and unsync in which case it looks like a bug
        // Because the numbers can be decreasing because they are being used on the scene
        m_fullCountText.SetText($"{m_current.ToStringStandard()}/{m_max.ToStringStandard()}");
        m_countText.SetText($"{m_current.ToStringStandard()}/{m_max.ToStringStandard()}");

        // The cast truncates, so 9.7 of 10 still shows the progress bar, not the full one.
        bool full = (int)m_current >= m_max;
        m_fullBarContainer.SetActive(full);
        m_progressBarContainer.SetActive(!full);

        m_bar.fillAmount = m_current / m_max;
    }

    private void Update()
    {
        if (m_current < m_target)
        {
            m_current += m_lerpPerSecond * Time.deltaTime;
            // Caps the last frame's step so the shown value never passes the target.
            m_current = Mathf.Clamp(m_current, 0, m_target);
            ShowValue();
        }
    }
}
