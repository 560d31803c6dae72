/*
 * Shows an account error panel; pressing OK asks the stored LoginManager to create a new user and
 * hides the panel.
 */
using UnityEngine;

public class menu_AccountError3 : MonoBehaviour {

    LoginManager m_Parent;

    /// <summary>
    /// Must run before ButtonOk, which calls through m_Parent.
    /// </summary>
    public void Setup(LoginManager parent)
    {
        m_Parent = parent;
        gameObject.SetActive(true);
    }

    public void ButtonOk()
    {
        m_Parent.CreateNewUser();
        gameObject.SetActive(false);
    }
}
