/*
 * Puts translated strings onto a UI object's DKCButton, Text or SmartText component, and refreshes
 * them on Start, on re-enable and on each language change event. LocaliseText caches those
 * components once and takes its key from the component's current text if none is set. It then asks
 * the Localisation singleton for a plain or parameterised translation, but only once its strings
 * are loaded. LocalisationMaterialEntry is a serializable key, resource and category triple.
 */
using UnityEngine.UI;
using MelriLor.UI;
using MelriLor.Core;
using System;
using UnityEngine;

namespace MelriLor.Localisation
{
  [System.Serializable]
  public class LocalisationMaterialEntry
  {
    public string Key;

    public ResourcesObject Value;

    public string Category;

    public LocalisationMaterialEntry( string k, ResourcesObject v, string c )
    {
      this.Key = k;
      this.Value = v;
      this.Category = c;
    }

    public LocalisationMaterialEntry( LocalisationMaterialEntry entry )
    {
      this.Key = entry.Key;
      this.Value = entry.Value;
      this.Category = entry.Category;
    }
  }

  [DisallowMultipleComponent]
  public class LocaliseText : MonoBehaviour
  {
    private DKCButton m_cachedButton;
    private Text m_cachedText;
    private SmartText m_cachedSmartText;
    public string Key;
    private bool m_started;
    private bool m_hasCached;
    /// <summary>
    /// Null or empty text is ignored, and only the first component found (button, then Text, then
    /// SmartText) receives the value.
    /// </summary>
    public string Value
    {
      set
      {
        if ( ( string.IsNullOrEmpty( value ) ) == false )
        {
          if ( m_hasCached == false )
          {
            CacheComponents();
          }
          if ( m_cachedButton != null )
          {
            m_cachedButton.SetText( value );
          }
          else if ( m_cachedText != null )
          {
            this.m_cachedText.text = value;
          }
          else if ( this.m_cachedSmartText != null )
          {
            this.m_cachedSmartText.text = value;
          }
        }
      }
    }

    public object[] Parameters
    {
      get;
      set;
    }

    private void CacheComponents()
    {
      m_hasCached = true;
      this.m_cachedButton = base.GetComponent<DKCButton>();
      this.m_cachedText = base.GetComponent<Text>();
      this.m_cachedSmartText = base.GetComponent<SmartText>();
    }

    public void Start()
    {
      CacheComponents();
      this.m_started = true;
      OnLocalise();
    }

    public void OnEnable()
    {
      // Before Start has run, nothing is localised here, because Start caches the components and
      // does the first pass.
      if ( m_started == true )
      {
        OnLocalise();
      }

      // This is paired with the unsubscribe in OnDisable, so disabled objects are not refreshed on
      // language changes.
      Localisation.OnLanguageChangedEvent += OnLocalise;
    }

    public void OnDisable()
    {
      Localisation.OnLanguageChangedEvent -= OnLocalise;
    }

    public void GrabKeyFromTextComponent()
    {
      DKCButton button = base.GetComponent<DKCButton>();
      if ( button != null )
      {
        Key = button.LocalisationKey;
      }
      else
      {
        var textComponent = base.GetComponent<Text>();
        if ( textComponent != null )
        {
          // The Key taken here stays set afterwards, so later passes never read the already
          // translated text back as a key.
          Key = textComponent.text;
        }
        else
        {
          var smartText = base.GetComponent<SmartText>();
          if ( smartText != null )
          {
            Key = smartText.text;
          }
        }
      }
    }

    public void OnLocalise()
    {
      if ( string.IsNullOrEmpty( Key ) )
      {
        GrabKeyFromTextComponent();
      }

      // If strings are not loaded yet, the text is left unchanged until a later call.
      if ( string.IsNullOrEmpty( Key ) == false && Singleton< Localisation >.Instance.StringsLoaded )
      {
        if ( Parameters == null )
        {
          this.Value = Singleton< Localisation >.Instance.Translate( Key );
        }
        else
        {
          this.Value = Singleton<Localisation>.Instance.TranslateWithParameter( Key, Parameters );
        }
      }
    }

    public void SetKey( string value )
    {
      Key = value;
      OnLocalise();
    }
  }
}
