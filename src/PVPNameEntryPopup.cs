/*
 * Popup for entering the player's PVP name. On start it shows the current alias only if a local
 * name is stored, limits and filters input, and hides the close button when no name exists yet, so
 * a first-time player must choose one. Confirming or ending the edit runs a coroutine that blocks
 * dojo input, sends the trimmed and uppercased alias to the user service, and on success stores
 * the returned alias locally and closes.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class PVPNameEntryPopup : Popup
{
    [SerializeField]
    private Button m_confimButton;

    [SerializeField]
    private GameObject m_closeButton;

    [SerializeField]
    private GameObject m_nameSpinner;
    [SerializeField]
    private InputField m_nameInput;

    private bool m_hasName = false;

    public void Start()
    {
        ShowCurrentName();
        m_nameInput.ActivateInputField();
        // Input is limited to 16 characters.
        m_nameInput.characterLimit = 16;    // See PC3-21224 - now restricts Profile names only at 16
        // Every typed character passes through ValidateInput before it is added.
        m_nameInput.onValidateInput += ValidateInput;
        // A stored local name decides whether the player may close the popup without naming.
        m_hasName = !string.IsNullOrEmpty((string)MelriLor.Core.Storage.KeyValueStorage.GetValue("dojo.pvp.name", string.Empty));

        // Disable close button if we don't have a name
        if (!m_hasName)
        {
            m_closeButton.SetActive(false);
        }
    }

    public void OnConfirm()
    {
        StartCoroutine(ChangeAliasCoroutine(m_nameInput.text));
    }

    public void OnClose()
    {
        _Close();
    }

    public void HandleEndEdit(string newValue)
    {
        StartCoroutine(ChangeAliasCoroutine(newValue));
    }

    public IEnumerator ChangeAliasCoroutine(string newAlias)
    {
        // Ensure inputs don't interact with the dojo when we are changing our alias
        ManagerCollection.Get<InputManager>().DisableSystem(InputBlockFlags.NameEntryProcessing);

        // Deal with any whitespace
        newAlias = newAlias.Trim();
        // Example: "  ace " becomes "ACE" before it is sent.
        newAlias = newAlias.ToUpper();

        var userService = ManagerCollection.Get<OnlineServiceManager>().GetPCubedService<MelriLor.PCubed.Services.UserService>();
        var operation = userService.ChangeCurrentUserAlias(newAlias);

        m_nameSpinner.Show();
        yield return StartCoroutine(operation.Wait());
        m_nameSpinner.Hide();
        // Input is re-enabled after the wait whether or not the change succeeded.
        ManagerCollection.Get<InputManager>().EnableSystem(InputBlockFlags.NameEntryProcessing);

        if (operation.IsSuccessful)
        {
            // Update the local faction name
            MelriLor.Core.Storage.KeyValueStorage.SetValue("dojo.pvp.name", userService.CurrentUser.Alias);
            _Close();
        }

        // Hide close button if input field is empty
        if (string.IsNullOrEmpty(m_nameInput.text))
        {
            // The close button is also hidden after a failed change if the field is empty.
            m_closeButton.SetActive(false);
        }

        yield return null;
    }

    private void ShowCurrentName()
    {
        m_nameInput.text = string.Empty;

        var userService = ManagerCollection.Get<OnlineServiceManager>().GetPCubedService<MelriLor.PCubed.Services.UserService>();
        if (userService != null && userService.CurrentUser != null && userService.CurrentUser.Alias != null)
        {
            var localAlias = (string)MelriLor.Core.Storage.KeyValueStorage.GetValue("dojo.pvp.name", string.Empty);
            var nameIsSet = !string.IsNullOrEmpty(localAlias);
            // Without a stored local name, the service's alias is not shown, so the field stays
            // empty.
            if (nameIsSet)
            {
                m_nameInput.text = userService.CurrentUser.Alias;
            }
            else
            {
                m_nameInput.text = string.Empty;
            }
        }
    }

    private char ValidateInput(string input, int newCharIndex, char newChar)
    {
        // Test for illegal characters
        var charToAdd = newChar;

        // When appending, newCharIndex equals input.Length and clamps to the last character, so
        // for "AB" cBefore is 'B'; empty input counts as a space, which blocks a leading space.
        char cBefore = input.Length > 0 ? input[Mathf.Clamp(newCharIndex, 0, input.Length - 1)] : ' ';

        // Letters, digits and ! - _ ' are always accepted.
        if (!char.IsLetterOrDigit(newChar) && newChar != '!' && newChar != '-' && newChar != '_' && newChar != '\'')
        {
            if (newChar != ' ' || cBefore == ' ')
            {
                // A space is accepted only after a non-space; returning '\0' makes the InputField
                // drop the character.
                charToAdd = '\0';
            }
        }

        return charToAdd;
    }
}
