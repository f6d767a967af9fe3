/*
 * Asset listing scriptable objects to load remotely and others to exclude; only the first list has
 * an accessor.
 */
using UnityEngine;
public class RemoteDataConfig : ScriptableObject
{

    [SerializeField]
    private ScriptableObject[] m_assetsToLoadRemotely;
    public ScriptableObject[] AssetsToLoadRemotely
    {
        get { return m_assetsToLoadRemotely; }
    }

    [SerializeField]
    private ScriptableObject[] m_assetsToExclude;

}
