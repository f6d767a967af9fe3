/*
 * Resizes a fill rect to a fraction of a bounds rect along whichever axes are enabled.
 */
using UnityEngine;

public class PercentageFillBar : MonoBehaviour
{
    [SerializeField]
    private bool m_horizontalFill;
    [SerializeField]
    private bool m_verticalFill;
    [SerializeField]
    private RectTransform m_fillImage;
    [SerializeField]
    private RectTransform m_boundsRect;

    #region Public Methods

    public void SetPercentage(float percent)
    {
        // Out-of-range input is clamped, so 1.5 fills completely and -0.2 gives zero size.
        percent = Mathf.Clamp01(percent);
        Vector2 newSize = m_boundsRect.sizeDelta;

        if (m_horizontalFill)
        {
            newSize.x *= percent;
        }
        else
        {
            // A disabled axis keeps the fill's own size, not the bounds size. With bounds 200x20,
            // horizontal only and 0.25, x becomes 50 and y stays as it was.
            newSize.x = m_fillImage.sizeDelta.x;
        }

        if (m_verticalFill)
        {
            newSize.y *= percent;
        }
        else
        {
            newSize.y = m_fillImage.sizeDelta.y;
        }

        m_fillImage.sizeDelta = newSize;
    }

    #endregion Public Methods
}
