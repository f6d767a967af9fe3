using UnityEngine;

/// <summary>
/// A bottom bar button that is drawn above its neighbours while its section is the current one.
/// </summary>
public class BottomBarButton : MonoBehaviour
{
    private int m_siblingIndex = -1;

    /// <summary>
    /// Coming to the front moves the button last among its siblings, so it draws over them; going
    /// back puts it where it was.
    /// </summary>
    public void SetInFront(bool inFront)
    {
        if (inFront)
        {
            if (m_siblingIndex < 0)
            {
                m_siblingIndex = transform.GetSiblingIndex();
            }
            transform.SetAsLastSibling();
        }
        else if (m_siblingIndex >= 0)
        {
            transform.SetSiblingIndex(m_siblingIndex);
            m_siblingIndex = -1;
        }
    }
}
