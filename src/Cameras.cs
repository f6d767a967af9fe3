using UnityEngine;

/// <summary>
/// Holds the scene cameras and main canvas, and turns Screen.safeArea into a full-width viewport
/// rect.
/// </summary>
public class Cameras : SingletonInstance<Cameras> 
{
    Rect safeArea;
    float viewY;
    float viewH = 1f;

    public bool isDebugSafeArea;
    public bool isIphoneXDebug;

	[SerializeField]
	private Camera m_environmentCamera;

	[SerializeField]
	private Camera m_uiCamera;

	[SerializeField]
	private Camera m_iPhoneXCamera;

	[SerializeField]
	private Canvas m_mainCanvas;

	public void Start()
	{

	}

    /// <summary>
    /// Returns viewport fractions. Example: height 2436, safe area yMin 102, yMax 2388: viewY = 1 -
    /// 2388/2436 ≈ 0.0197, viewH = 1 - (102/2436 + 0.0197) ≈ 0.9384.
    /// </summary>
    public Rect ConformToViewportRect()
    {
        safeArea = Screen.safeArea;
        viewY = 1f - safeArea.yMax / Screen.height;
        viewH = 1f - (safeArea.yMin / Screen.height + viewY);

        if (isIphoneXDebug)
        {
            viewY = 1f - 2304f / Screen.height; //2304 is the pixel height of the image you are adding to the scene to accommodate for the folding corners on top of out menu background
            viewH = 1f - (102f / Screen.height + viewY); //102 is the pixel height of the smallest static part of the image (from the centre of the phone to the bottom edge) 
        }

        return new Rect(0, viewY, 1, viewH);
    }

    /// <summary>
    /// Reads the values from the last ConformToViewportRect call; before any call viewY is zero and
    /// viewH is one, so only the debug flag counts.
    /// </summary>
    public bool IsIphoneX()
    {
        return viewY > 0 || viewH < 1 || isIphoneXDebug;
    }

	/// <summary>
    /// Retrieves screen resolution info.
    /// </summary>
    /// <returns>Screen resolution info</returns>
    public string RetrieveScreenResInfo()
    {
        // Called first so the fields below describe the current screen.
        ConformToViewportRect();

        string screenResInfo = "viewH:   " + viewH 
                                + "\nviewY:   " + viewY 
                                + "\nsafeArea:   " + safeArea 
                                + "\nsafeArea.yMin:   " + safeArea.yMin 
                                + "\nsafeArea.yMax:   " + safeArea.yMax 
                                + "\nScreen.width:   " + Screen.width 
                                + "\nScreen.height:   " + Screen.height;
        return screenResInfo;
    }

	public Camera EnvironmentCamera
	{
		get
		{
			if (m_environmentCamera == null)
        	{
				DKCLog.Warning("EnvironmentCamera not set up in Cameras");
			}
			return m_environmentCamera;
		}
	}

	public Camera UICamera
	{
		get
		{
			if (m_uiCamera == null)
        	{
				DKCLog.Warning("UICamera not set up in Cameras");
			}
			return m_uiCamera;
		}
	}

	public Camera IPhoneXCamera
	{
		get
		{
			if (m_iPhoneXCamera == null)
			{
				DKCLog.Warning("IPhoneXCamera not set up in Cameras");
			}
			return m_iPhoneXCamera;
		}
	}

	public Canvas MainCanvas
	{
		get
		{
			if (m_mainCanvas == null)
			{
				// The lookup by tag runs only while the field is null; once found, the result is
				// kept.
				DKCLog.Warning("MainCanvas not set up in Cameras. A FindGameObjectWithTag was used to find it :( Please fix.");
				GameObject canvas = GameObject.FindGameObjectWithTag("MainCanvas");
				if (canvas != null)
				{
					m_mainCanvas = canvas.GetComponent<Canvas>();
				}
			}
			return m_mainCanvas;
		}
	}
}
