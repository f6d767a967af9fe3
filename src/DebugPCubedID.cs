/*
 * Each time the object is enabled, writes the current online user's PCubed ID to a text field,
 * leaving it unchanged if there is no user.
 */
using MelriLor.PCubed.Services;
using UnityEngine;
using UnityEngine.UI;

public class DebugPCubedID : MonoBehaviour
{
    public Text m_text;

    private void OnEnable()
    {
        UserService user = ManagerCollection.Get<OnlineServiceManager>().GetPCubedService<UserService>();

        if (user == null || user.CurrentUser == null)
            return;

        m_text.text = user.CurrentUser.PCubedID.ToString();
    }
}
