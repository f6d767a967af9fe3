/*
 * Keeps a name label in step with the player's PVP name, refreshing on enable, on user changes and
 * when the name entry popup closes. It stays subscribed to both events while enabled, and clicking
 * the name opens that popup.
 */
using UnityEngine;
using MelriLor.Core.Storage;
using MelriLor.PCubed;
using MelriLor.PCubed.Services;
using UnityEngine.UI;
using MelriLor.Localisation;

public class PVPPlayerNamePopulator : MonoBehaviour
{
	[SerializeField] private Text m_nameText;

	void OnEnable()
	{
		ManagerCollection.Get<SceneTransitionManager>().OnPopupClosed += OnPopupClosed;

		UserService userService = ManagerCollection.Get<OnlineServiceManager>().GetPCubedService<UserService>();

		RefreshName();

		userService.UserModified += UserChanged;
	}

	void OnDisable()
	{
		ManagerCollection.Get<SceneTransitionManager>().OnPopupClosed -= OnPopupClosed;

		UserService userService = ManagerCollection.Get<OnlineServiceManager>().GetPCubedService<UserService>();

		userService.UserModified -= UserChanged;
	}

	private void OnPopupClosed(PopupType type)
	{
		if (type == PopupType.PVPNameEntry)
		{
			RefreshName();
		}
	}

	private void UserChanged(MelriLor.PCubed.User user)
	{
		RefreshName();
	}

	public void RefreshName()
	{
        UserService userService = ManagerCollection.Get<OnlineServiceManager>().GetPCubedService<UserService>();

        // If the service, user or alias is missing, nothing changes and the label keeps its
        // previous text.
        if (userService != null && userService.CurrentUser != null && userService.CurrentUser.Alias != null)
        {
            // Check if this is the first time using PVP
            string currentPVPName = (string)KeyValueStorage.GetValue("dojo.pvp.name", (Value)string.Empty);
			// isFirstTime is true when a non-empty PVP name is stored; then the account alias is
			// shown, otherwise the translated NAME_MANAGER text.
			bool isFirstTime = !string.IsNullOrEmpty(currentPVPName);

			if (isFirstTime)
			{
				m_nameText.text = userService.CurrentUser.Alias;
			}
			else
			{
				m_nameText.text = Localisation.Instance.Translate("NAME_MANAGER");
			}
        }
    }

	public void OnNameClicked()
	{
		ManagerCollection.Get<SceneTransitionManager>().ShowPopup(PopupType.PVPNameEntry);
	}
}
