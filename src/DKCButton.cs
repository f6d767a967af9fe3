using System;
using System.Collections.Generic;
using MelriLor.Core;
using MelriLor.Localisation;
using MelriLor.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A button with named visual states. It sits beside the Selectable (usually a Button) that takes
/// the clicks: screens bind their handlers to that Button's onClick, and this component decides
/// what the button shows and whether it can be clicked. Each state has its own objects and labels;
/// only the ones of the current state are shown.
/// </summary>
[DisallowMultipleComponent]
public class DKCButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public enum ButtonStates
    {
        Normal,
        CTA,
        Disabled,
        GREY,
        ON,
    }

    [Serializable]
    public class StateObject
    {
        public ButtonStates State;
        public GameObject Object;
    }

    public event Action OnButtonPressed = delegate { };
    public event Action OnButtonReleased = delegate { };

    /// <summary>
    /// Takes the clicks; when none is assigned, the Selectable on the same GameObject is used.
    /// </summary>
    [SerializeField]
    private Selectable m_selectable;

    [SerializeField]
    private ButtonStates m_currentState = ButtonStates.Normal;

    [SerializeField]
    private List<StateObject> m_stateObjects = new List<StateObject>();

    [SerializeField]
    private List<DKCButtonText> m_texts = new List<DKCButtonText>();

    /// <summary>
    /// Read by a LocaliseText on the same GameObject when it has no key of its own.
    /// </summary>
    [SerializeField]
    private string m_localisationKey = string.Empty;

    public ButtonStates CurrentState { get { return m_currentState; } }

    public string LocalisationKey { get { return m_localisationKey; } }

    private void Awake()
    {
        if (m_selectable == null)
        {
            m_selectable = GetComponent<Selectable>();
        }

        RefreshState();
    }

    public void SetState(ButtonStates state)
    {
        m_currentState = state;
        RefreshState();
    }

    /// <summary>
    /// Moves the button onto the Selectable of another object, for buttons whose art is swapped
    /// as a whole; the current state is applied to it at once.
    /// </summary>
    public void SetActiveSelectable(GameObject selectableObject)
    {
        m_selectable = selectableObject.GetComponent<Selectable>();
        RefreshState();
    }

    /// <summary>
    /// Only Disabled blocks clicks; GREY only looks inactive.
    /// </summary>
    private void RefreshState()
    {
        if (m_selectable != null)
        {
            m_selectable.interactable = m_currentState != ButtonStates.Disabled;
        }

        for (int i = 0; i < m_stateObjects.Count; i++)
        {
            if (m_stateObjects[i].Object != null)
            {
                m_stateObjects[i].Object.SetActive(m_stateObjects[i].State == m_currentState);
            }
        }
    }

    #region Text

    /// <summary>
    /// Writes the text as it is into the labels of every state. A LocaliseText on the button
    /// writes its translations through here.
    /// </summary>
    public void SetText(string text)
    {
        for (int i = 0; i < m_texts.Count; i++)
        {
            WriteText(m_texts[i], text);
        }
    }

    /// <summary>
    /// Writes the text into the labels of one state only.
    /// </summary>
    public void SetText(ButtonStates state, string text)
    {
        for (int i = 0; i < m_texts.Count; i++)
        {
            if (m_texts[i].ButtonState == state)
            {
                WriteText(m_texts[i], text);
            }
        }
    }

    /// <summary>
    /// Shows a text made by the caller (a price, for example) in place of the localised label. The
    /// key is cleared, so a later language change does not write the translation over it.
    /// </summary>
    public void SetSpecifiedText(string text)
    {
        m_localisationKey = string.Empty;

        LocaliseText localised = GetComponent<LocaliseText>();
        if (localised != null)
        {
            localised.Key = string.Empty;
        }

        SetText(text);
    }

    /// <summary>
    /// With a LocaliseText on the button the key goes to it, so the label follows language
    /// changes; without one the key is translated once here.
    /// </summary>
    public void SetLocalisedText(string key, params object[] parameters)
    {
        m_localisationKey = key;

        LocaliseText localised = GetComponent<LocaliseText>();
        if (localised != null)
        {
            localised.Key = key;
            localised.Parameters = parameters.Length > 0 ? parameters : null;
            localised.OnLocalise();
        }
        else if (parameters.Length > 0)
        {
            SetText(Singleton<Localisation>.Instance.TranslateWithParameter(key, parameters));
        }
        else
        {
            SetText(Singleton<Localisation>.Instance.Translate(key));
        }
    }

    private static void WriteText(DKCButtonText label, string text)
    {
        if (label.Text != null)
        {
            label.Text.text = text;
        }
        else if (label.SmartText != null)
        {
            label.SmartText.text = text;
        }
    }

    #endregion

    #region Pointer

    /// <summary>
    /// Press and release are reported only while the button can be clicked.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
    {
        if (m_currentState != ButtonStates.Disabled)
        {
            OnButtonPressed();
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (m_currentState != ButtonStates.Disabled)
        {
            OnButtonReleased();
        }
    }

    #endregion
}
