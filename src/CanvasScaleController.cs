using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// At Start, picks whether the CanvasScaler matches width or height. An aspect (width/height) above
/// 0.5625 matches height (1); otherwise it matches width (0).
/// </summary>
public class CanvasScaleController : MonoBehaviour
{

    private CanvasScaler m_scaler;

    /// <summary>
    /// 540 / 960 = 0.5625. A 1080x1920 screen equals it exactly and so matches width.
    /// </summary>
    private float m_midway = 0.5625f;// this is for 960:540 which is a squewed 16:9

    // Use this for initialization
    void Start()
    {
        m_scaler = GetComponent<CanvasScaler>();
        if (m_scaler == null)
        {
            DKCLog.Error("{0} has no CanvasScaler component!", name);
            return;
        }

        //WATCHOUT: This wont work if enable isnt called after screen resolution changes, but I cant see a way around that
        float aspect = (float)Screen.width / Screen.height;

        //Less than midway means taller than the arbitrary setting, thus we need to use width to get the correct sizing
        if (aspect > m_midway)
        {
            //Wider than the designers wanted, so match height
            m_scaler.matchWidthOrHeight = 1;
        }
        else
        {
            //Taller than the designers wanted, so match the width
            m_scaler.matchWidthOrHeight = 0;
        }
    }
}
