/*
 * Base for debug menu tabs. Awake loads the tab's profile once and marks it loaded, Id is the
 * concrete class name, and subclasses implement saving and loading.
 */
using UnityEngine;

public abstract class DebugMenuTab : MonoBehaviour, IProfileDelegate {

    private bool m_profileLoaded = false;


    #region IProfileDelegate implementation

    public bool ProfileHasLoaded {
        get { return m_profileLoaded; }
    }

    public virtual void Awake() {
        if (!m_profileLoaded) {
            LoadProfile();
            m_profileLoaded = true;
        }
    }

    public string Id {
        get { return GetType().Name; }
    }

    public virtual void PostLoadProfile() { }

    public abstract void SaveProfile();
    public abstract void LoadProfile();

    #endregion
		
}
