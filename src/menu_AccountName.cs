/*
 * Lets the player choose an account name. Each edit recolours the text and enables Save only when
 * GetNameErrors finds no problem; finishing input also pops up the first error found. Setup must
 * run first: it fills the field with the default name when the menu can't be closed (the current
 * username otherwise), opens the keyboard and calls the stored callback with true. ButtonSave
 * sends the name once, blocking input until the server replies.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Text.RegularExpressions;
using ServerObjects;

public class menu_AccountName : GameMenu, IGameMenu {

	public AccountNameCustomInputField txtInputName;
	public Button buttSave;
	public Button buttClose;

	private Action<bool> nameChangeCallBack;
	private TouchScreenKeyboard keyboard;

	private bool nameSaved;

	private bool validate(string name)
	{
		 // The pattern is read from the properties each call, and a name passes if any match is
		 // found anywhere in it.
		 Regex regex = new Regex(GSProperties.ByIdAsString("name validation regex"));
		 MatchCollection matches = regex.Matches(name);
		 return matches.Count > 0;
	}

	public void InputDone()
	{
		string errors = GetNameErrors ();

		if (errors == null) {
			buttSave.interactable = true;
		} else {
			buttSave.interactable = false;
			PopupManager.Instance ().NewOkayPopup (I2.Loc.ScriptLocalization.TXT_SCRIPTS_AccountName_InvalidName, errors);
		}
	}

	public void InputChanged()
	{
		// The colour reflects only the pattern check, so a three-letter name can show white while
		// Save stays disabled.
		txtInputName.textComponent.color = validate (txtInputName.text) ? Color.white : Color.red;
		string errors = GetNameErrors ();

		if (errors == null) {
			buttSave.interactable = true;
		} else {
			buttSave.interactable = false;
		}
	}

	public void SetNameChangeCallback(Action<bool> nameChangeCallBack) {
		this.nameChangeCallBack = nameChangeCallBack;
	}

	public void Setup(bool isClosable = true) {
		nameSaved = false;
		if (!isClosable) {
			txtInputName.text = I2.Loc.ScriptLocalization.TXT_SCRIPTS_DefaultPlayerName;
		} else {
			txtInputName.text = BlitzHelper.currentUser.GetUsername ();
		}
		txtInputName.SelectAllText ();
		keyboard = TouchScreenKeyboard.Open (txtInputName.text);
		Debug.Log ("Name is now: " + txtInputName.text);
		InputChanged ();

		buttClose.interactable = isClosable;
		if (nameChangeCallBack != null) {
			nameChangeCallBack (true);
		}
		//focus the keyboard now
		txtInputName.ActivateInputField ();
	}

	public void ButtonSave() {
		if (nameSaved) {
			return;
		}

		// Set before sending so repeated taps during the request do nothing; only an error reply
		// clears it to allow a retry.
		nameSaved = true;
		LoadingManager.Instance.EnableInputBlocker ();
		ServerManager.Instance.SendMSG_changeAccountName (txtInputName.text, (ServerObj_Response resp) => {
			LoadingManager.Instance.DisableInputBlocker ();
			if (resp.error != null) {
				nameSaved = false;
				PopupManager.Instance ().NewOkayPopup (I2.Loc.ScriptLocalization.TXT_SCRIPTS_AccountName_InvalidName, I2.Loc.ScriptLocalization.TXT_SCRIPTS_AccountName_InvalidName);
			} else {
				// The stored name is the encoded form of the typed text.
				BlitzHelper.currentUser.SetUsername(GameUtil.EncodeNonAsciiString( txtInputName.text ));
				VillageManager.Instance.m_villageMain.UsernameChanged ();
				if (nameChangeCallBack != null) {
					nameChangeCallBack (true);
				}
				CloseMenu ();
			}
		});
	}

	string GetNameErrors() {
		// Checks run in order (length 4 to 12, pattern, bad words) and the first failure's message
		// is returned, so "Bob" reports too short without reaching the pattern.
		if (string.IsNullOrEmpty (txtInputName.text) || txtInputName.text.Length < 4) {
			return I2.Loc.ScriptLocalization.TXT_SCRIPTS_AccountName_NameTooShort;
		}

		if (string.IsNullOrEmpty (txtInputName.text) || txtInputName.text.Length > 12) {
			return I2.Loc.ScriptLocalization.TXT_SCRIPTS_AccountName_NameTooLong;
		}

		if (!validate (txtInputName.text)) {
			return I2.Loc.ScriptLocalization.TXT_SCRIPTS_AccountName_NameHasInvalid;
		}

		if (BadwordsFilter.ContainsBadWords (txtInputName.text)) {
			return I2.Loc.ScriptLocalization.TXT_SCRIPTS_AccountName_NameContainsProfanity;
		}

		return null;
	}

	public void ChangeTopConfig() {
		if (VillageManager.Instance != null) {
		}
	}
}
