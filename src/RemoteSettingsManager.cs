using MelriLor.Core.Storage;
using UnityEngine;

/*!
* @class RemoteSettingsManager
* @brief Manager providing the remote settings data.
*
* Primary interface for any class wanting to access remote settings.
*/
public class RemoteSettingsManager : MonoBehaviour, IDataLoadable
{
    /// <summary>
    /// Stays null until LoadData runs. The getter creates a default instance if read earlier, and a
    /// later LoadData may then replace it.
    /// </summary>
    private RemoteSettings m_remoteSettings;

    public RemoteSettings RemoteSettings
    {
        get
        {
            if (m_remoteSettings == null)
            {
                m_remoteSettings = new RemoteSettings(); // Temp hack as some code is run before data loader can assign it in Awake
            }
            return m_remoteSettings;
        }
    }

    public void LoadData(IDataLoader loader)
    {
        loader.Load<RemoteSettings>("Data/RemoteSettings", ref m_remoteSettings);
    }
}
