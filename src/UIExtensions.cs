/*
 * Extension methods let UI code show, hide and toggle objects, set button interactivity, colours,
 * sprites and text, and apply localised text without null checks at the call site. Each method
 * does nothing when its target is null. Unity's overloaded null comparison also treats destroyed
 * objects as null, so calls on a destroyed component are ignored instead of throwing. The
 * visibility methods act on the whole GameObject, so hiding one component deactivates every
 * component and child on that object.
 */
using UnityEngine;

using UnityEngine.UI;

using MelriLor.Localisation;
using MelriLor.UI;

public static class UIExtensions
{
    #region Visibility

    /// <summary>
    /// Activates the whole GameObject, which differs from setting enabled, since enabled affects
    /// only this component.
    /// </summary>
    public static void Show(this MonoBehaviour ui)
    {
        if (ui != null)
        {
            ui.gameObject.SetActive(true);
        }
    }

    public static void Hide(this MonoBehaviour ui)
    {
        if (ui != null)
        {
            ui.gameObject.SetActive(false);
        }
    }

    public static void SetVisible(this MonoBehaviour ui, bool visible)
    {
        if (ui != null)
        {
            ui.gameObject.SetActive(visible);
        }
    }

    /// <summary>
    /// Flips activeSelf, not activeInHierarchy. Under an inactive parent the object's own flag
    /// changes, but it stays hidden until the parent is active.
    /// </summary>
    public static void ToggleVisible(this MonoBehaviour ui)
    {
        if (ui != null)
        {
            ui.gameObject.SetActive(!ui.gameObject.activeSelf);
        }
    }

    /// <summary>
    /// These types are not MonoBehaviours, so they need their own overloads. A RectTransform binds
    /// to this group rather than the Transform one because it is the more specific match.
    /// </summary>
    public static void Show(this RectTransform ui)
    {
        if (ui != null)
        {
            ui.gameObject.SetActive(true);
        }
    }

    public static void Hide(this RectTransform ui)
    {
        if (ui != null)
        {
            ui.gameObject.SetActive(false);
        }
    }

    public static void SetVisible(this RectTransform ui, bool visible)
    {
        if (ui != null)
        {
            ui.gameObject.SetActive(visible);
        }
    }

    public static void ToggleVisible(this RectTransform ui)
    {
        if (ui != null)
        {
            ui.gameObject.SetActive(!ui.gameObject.activeSelf);
        }
    }

    public static void Show(this Transform ui)
    {
        if (ui != null)
        {
            ui.gameObject.SetActive(true);
        }
    }

    public static void Hide(this Transform ui)
    {
        if (ui != null)
        {
            ui.gameObject.SetActive(false);
        }
    }

    public static void SetVisible(this Transform ui, bool visible)
    {
        if (ui != null)
        {
            ui.gameObject.SetActive(visible);
        }
    }

    public static void ToggleVisible(this Transform ui)
    {
        if (ui != null)
        {
            ui.gameObject.SetActive(!ui.gameObject.activeSelf);
        }
    }

    /// <summary>
    /// Hiding a camera deactivates its whole GameObject, so every other component on that object
    /// stops as well.
    /// </summary>
    public static void Show(this Camera cam)
    {
        if (cam != null)
        {
            cam.gameObject.SetActive(true);
        }
    }

    public static void Hide(this Camera cam)
    {
        if (cam != null)
        {
            cam.gameObject.SetActive(false);
        }
    }

    public static void SetVisible(this Camera cam, bool visible)
    {
        if (cam != null)
        {
            cam.gameObject.SetActive(visible);
        }
    }

    public static void ToggleVisible(this Camera cam)
    {
        if (cam != null)
        {
            cam.gameObject.SetActive(!cam.gameObject.activeSelf);
        }
    }

    public static void Show(this CanvasRenderer ui)
    {
        if (ui != null)
        {
            ui.gameObject.SetActive(true);
        }
    }

    public static void Hide(this CanvasRenderer ui)
    {
        if (ui != null)
        {
            ui.gameObject.SetActive(false);
        }
    }

    public static void SetVisible(this CanvasRenderer ui, bool visible)
    {
        if (ui != null)
        {
            ui.gameObject.SetActive(visible);
        }
    }

    public static void ToggleVisible(this CanvasRenderer ui)
    {
        if (ui != null)
        {
            ui.gameObject.SetActive(!ui.gameObject.activeSelf);
        }
    }

    /// <summary>
    /// The GameObject overloads call SetActive directly; every other group goes through the
    /// target's gameObject.
    /// </summary>
    public static void Show(this GameObject obj)
    {
        if (obj != null)
        {
            obj.SetActive(true);
        }
    }

    public static void Hide(this GameObject obj)
    {
        if (obj != null)
        {
            obj.SetActive(false);
        }
    }

    public static void SetVisible(this GameObject obj, bool visible)
    {
        if (obj != null)
        {
            obj.SetActive(visible);
        }
    }

    public static void ToggleVisible(this GameObject obj)
    {
        if (obj != null)
        {
            obj.SetActive(!obj.activeSelf);
        }
    }

    #endregion

    #region Button

    /// <summary>
    /// DisableInput and EnableInput change interactable, which blocks or allows clicks and shows
    /// the button's disabled or normal state while it stays visible.
    /// </summary>
    public static void DisableInput(this Button button)
    {
        if (button != null)
        {
            button.interactable = false;
        }
    }

    public static void EnableInput(this Button button)
    {
        if (button != null)
        {
            button.interactable = true;
        }
    }

    /// <summary>
    /// A null button reports false, the same as a disabled one, so callers cannot tell the two
    /// apart.
    /// </summary>
    public static bool IsInputActive(this Button button)
    {
        if (button != null)
        {
            return button.interactable;
        }

        return false;
    }

    public static void SetInputEnabled(this Button button, bool enable)
    {
        if(button != null)
        {
            button.interactable = enable;
        }
    }

    #endregion

    #region Graphic

    public static void SetColor(this Graphic graphic, Color color)
    {
        if (graphic != null)
        {
            graphic.color = color;
        }
    }

    #endregion

    #region Image

    public static void SetImage(this Image image, Sprite sprite)
    {
        if (image != null)
        {
            image.sprite = sprite;
        }
    }

    #endregion

    #region Text

    public static void SetText(this Text text, string value)
    {
        if (text != null)
        {
            text.text = value;
        }
    }

    /// <summary>
    /// Sets the InputField's own text rather than the text of a child label.
    /// </summary>
    public static void SetText(this InputField input, string value)
    {
        if (input != null)
        {
            input.text = value;
        }
    }

    /// <summary>
    /// Formats with string.Format, so value must be a composite format string, and a placeholder
    /// index beyond the parameters throws FormatException. For example, "{0}/{1}" with 3 and 5
    /// gives "3/5".
    /// </summary>
    public static void SetText(this Text text, string value, params object[] parameters)
    {
        if (text != null)
        {
            text.text = string.Format(value, parameters);
        }
    }

    /// <summary>
    /// The SmartText overloads mirror the Text ones: a null target is skipped, and the params form
    /// goes through string.Format.
    /// </summary>
    public static void SetText(this SmartText text, string value)
    {
        if (text != null)
        {
            text.text = value;
        }
    }

    public static void SetText(this SmartText text, string value, params object[] parameters)
    {
        if (text != null)
        {
            text.text = string.Format(value, parameters);
        }
    }

    #endregion

    #region Localisation

    /// <summary>
    /// Treats the string as a localisation key and passes it to LocaliseTextExtensions.SetText,
    /// unlike SetText, which writes the string as given.
    /// </summary>
    public static void SetLocalisedText(this Text text, string key)
    {
        if (text != null)
        {
            LocaliseTextExtensions.SetText(text, key);
        }
    }

    /// <summary>
    /// The parameters travel with the key to LocaliseTextExtensions.SetText.
    /// </summary>
    public static void SetLocalisedText(this Text text, string key, params object[] parameters)
    {
        if (text != null)
        {
            LocaliseTextExtensions.SetText(text, key, parameters);
        }
    }

    public static void SetLocalisedText(this SmartText text, string key)
    {
        if (text != null)
        {
            LocaliseTextExtensions.SetText(text, key);
        }
    }

    public static void SetLocalisedText(this SmartText text, string key, params object[] parameters)
    {
        if (text != null)
        {
            LocaliseTextExtensions.SetText(text, key, parameters);
        }
    }

    /// <summary>
    /// Passes only parameters through SetParams, with no key.
    /// </summary>
    public static void SetLocalisedTextParams(this Text text, params object[] parameters)
    {
        if (text != null)
        {
            text.SetParams(parameters);
        }
    }

    public static void SetLocalisedTextParams(this SmartText text, params object[] parameters)
    {
        if (text != null)
        {
            text.SetParams(parameters);
        }
    }

    #endregion
}
