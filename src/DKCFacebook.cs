using UnityEngine;
using MelriLor.Core;

public class DKCFacebook : Singleton<DKCFacebook>
{
    /// <summary>
    /// Flag used to differentiate between pause events called actively by the game 
    /// and those called by the user through the OS.
    /// </summary>
    private bool m_activelyPaused;

    void Awake()
    {
        Facebook.Unity.FB.Init(OnFBInitialised);
    }

    private void OnFBInitialised()
    {
        if (Facebook.Unity.FB.IsInitialized)
        {
            Facebook.Unity.FB.ActivateApp();
        }
    }

    private void OnApplicationPause(bool pauseStatus)
    {
        // On resume, activation is reported again, or Facebook is initialised if the first init
        // had not completed.
        if (!pauseStatus && m_activelyPaused)
        {
            if (Facebook.Unity.FB.IsInitialized)
            {
                Facebook.Unity.FB.ActivateApp();
            }
            else
            {
                Facebook.Unity.FB.Init(OnFBInitialised);
            }

            m_activelyPaused = false;
        }
        else if (pauseStatus)
        {
            m_activelyPaused = true;
        }
    }
}
