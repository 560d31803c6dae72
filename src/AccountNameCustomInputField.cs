using UnityEngine;


/// <summary>
/// Exposes the protected SelectAll so other scripts can select the whole name.
/// </summary>
public class AccountNameCustomInputField : UnityEngine.UI.InputField
{
	/// <summary>
	/// Workaround because select all function belongs to SelectionBaseInputField.IInput
	/// but can't seem to get it from the InputField class because of the protected or whatever.
	/// </summary>
	public void SelectAllText() {
		this.SelectAll();
	}
}
