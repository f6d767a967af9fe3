/*
 * Extension methods that apply one string to every element of a Text or SmartText array, in array
 * order, either directly or through each element's localised setter. An empty array does nothing,
 * and a null array throws when its Length is read.
 */
using UnityEngine;
using UnityEngine.UI;
using MelriLor.UI;

public static class TextExtensions
{
    public static void SetText(this Text[] texts, string text)
    {
        for (int i = 0; i < texts.Length; ++i)
        {
            texts[i].SetText(text);
        }
    }

    public static void SetLocalisedText(this Text[] texts, string text)
    {
        for (int i = 0; i < texts.Length; ++i)
        {
            texts[i].SetLocalisedText(text);
        }
    }

    public static void SetText(this SmartText[] texts, string text)
    {
        for (int i = 0; i < texts.Length; ++i)
        {
            texts[i].SetText(text);
        }
    }

    public static void SetLocalisedText(this SmartText[] texts, string text)
    {
        for (int i = 0; i < texts.Length; ++i)
        {
            texts[i].SetLocalisedText(text);
        }
    }
}
