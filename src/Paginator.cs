/*
 * Splits a list of items into pages and reports the first and last item indices of the current
 * page to a callback. Initialise must run before Page is set, because the setter takes the page
 * modulo m_numPages.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class Paginator : MonoBehaviour
{
    [SerializeField] private int   m_page;
    [SerializeField] private Text      m_text;

    private int m_numItems;
    private int m_numPerPage;
    private int m_numPages;

    private Action<int, int> m_onRepaginate;

    public int Page
    {
        get { return m_page;}
        set
        {
            // Wraps values that are too large, so page 5 of 3 pages becomes 2. Integer % keeps the
            // sign of negative values, which is why Previous adds m_numPages first.
            m_page = value % m_numPages;
            if ( m_text != null)
                m_text.text = string.Format( "Page {0}/{1}", m_page + 1, m_numPages);
            Refresh();
        }
    }

    public void Initialise( int numItems, int numPerPage, Action<int, int> onRepaginate)
    {
        m_numItems     = numItems;
        m_numPerPage   = numPerPage;
        // For example, 25 items at 10 per page give 3 pages. Zero items are raised to 1 page
        // below.
        m_numPages     = Mathf.CeilToInt( (float) numItems / (float) numPerPage );

        if ( m_numPages == 0)
            m_numPages = 1;

        m_onRepaginate = onRepaginate;
    }

    public void First()
    {
        Page = 0;
    }

    public void Next()
    {
        Page = (Page + 1) % m_numPages;
    }

    public void Previous()
    {
        Page = (Page - 1 + m_numPages) % m_numPages;
    }

    public void Last()
    {
        Page = m_numPages - 1;
    }

    public void Refresh()
    {
        if ( m_onRepaginate != null)
        {
            int firstItemForPage = m_page * m_numPerPage;
            // On page 2 of 25 items the indices are 20 and min(29, 24) = 24. With zero items the
            // result is first 0 and last -1.
            int lastItemForPage  = Mathf.Clamp( (m_page + 1) * m_numPerPage - 1, 0, m_numItems - 1);
            m_onRepaginate( firstItemForPage, lastItemForPage);
        }
    }
}
