/*
 * Shows one entry of the debug log list: Setup writes the message text and colors it by severity,
 * and a click asks the enclosing log menu to show the full message.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class LogMessageListItem : MonoBehaviour, ScrollBox2ListItem<menu_DevDebugLogs.LogMessage>
{
	[SerializeField]
	private Button m_Button;
	[SerializeField]
	private Text m_MessageText;

    private menu_DevDebugLogs.LogMessage m_LogMessage;

	private void Awake()
	{
		// The listener is registered once in Awake, so each Setup only needs to swap the stored
		// message and not rebind the button.
		m_Button.onClick.AddListener(new UnityAction(OnButtonClicked));
	}

	public void Setup(menu_DevDebugLogs.LogMessage data)
	{
		m_LogMessage = data;
		m_MessageText.text = menu_DevDebugLogs.GetLogMessageText(m_LogMessage);
		// Error, Assert and Exception are all shown red; warnings are yellow and plain logs white.
		switch(m_LogMessage.LogType)
		{
		case LogType.Error:
		case LogType.Assert:
		case LogType.Exception:
			m_MessageText.color = Color.red;
			break;
		case LogType.Warning:
			m_MessageText.color = Color.yellow;
			break;
		case LogType.Log:
			m_MessageText.color = Color.white;
			break;
		}
	}

    private void OnButtonClicked()
    {
        // The log menu is looked up through the parents at click time, so the item must sit under
        // a menu_DevDebugLogs.
        GetComponentInParent<menu_DevDebugLogs>().ShowFullMessage(m_LogMessage);
    }
}
