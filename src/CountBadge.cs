/*
 * Badge that shows a number, displaying any count above nine as 9+.
 */
using UnityEngine;
using UnityEngine.UI;

public class CountBadge : Badge
{
    [SerializeField]
    private Text m_text;

    public void SetCount(int count)
    {
        string countStr = count > 9 ? "9+" : count.ToString();
        m_text.text = countStr;
    }
}
