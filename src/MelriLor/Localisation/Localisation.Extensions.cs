/*
 * Sets and reads the text of Unity Text and SmartText labels through the localisation layer. When
 * the label's object carries a LocaliseText component, the key and parameters are stored on it and
 * its OnLocalise refreshes the label. Otherwise the key is translated with its parameters through
 * the Localisation singleton, and the result is written straight into the label. GetText returns
 * the stored key when a LocaliseText is present, so a key set through SetText reads back
 * unchanged.
 */
using UnityEngine;
using UnityEngine.UI;
using MelriLor.UI;
using MelriLor.Core;

namespace MelriLor.Localisation {
	public static class LocaliseTextExtensions {

		#region Localised Text

		public static void SetText(this Text textField, string text, params object[] parameters) {

			var localised = textField.GetComponent<LocaliseText>();

			if (localised != null) {

				localised.Key = text;
				localised.Parameters = parameters;

				localised.OnLocalise();

			} else {
				textField.text = Singleton<Localisation>.Instance.TranslateWithParameter(text, parameters);
			}
		}

		public static string GetText(this Text textField) {

			var localised = textField.GetComponent<LocaliseText>();

			if (localised != null) {
				return localised.Key;
			}

			return textField.text;
		}

		public static void SetText(this SmartText textField, string text, params object[] parameters) {

			var localised = textField.GetComponent<LocaliseText>();

			if (localised != null) {

				localised.Key = text;
				localised.Parameters = parameters;

				localised.OnLocalise();

			} else {
				textField.text = Singleton<Localisation>.Instance.TranslateWithParameter(text, parameters);
			}
		}

		public static string GetText(this SmartText textField) {

			var localised = textField.GetComponent<LocaliseText>();

			if (localised != null) {
				return localised.Key;
			}

			return textField.text;
		}

		/// <summary>
		/// Without a LocaliseText there is no stored key to translate again, so the parameters are
		/// dropped and the label is left as it is.
		/// </summary>
		public static void SetParams(this Text textField, params object[] parameters) {

			var localised = textField.GetComponent<LocaliseText>();

			if (localised != null) {

				localised.Parameters = parameters;
				localised.OnLocalise();

			}
		}

		public static void SetParams(this SmartText textField, params object[] parameters) {

			var localised = textField.GetComponent<LocaliseText>();

			if (localised != null) {

				localised.Parameters = parameters;
				localised.OnLocalise();

			}
		}

		#endregion
	}
}
