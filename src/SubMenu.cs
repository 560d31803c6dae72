/*
 * Base for menus that join the village manager's menu stack while enabled and leave it when
 * disabled. Closing either zooms the menu out, passing OnMenuClose to the zoom, or calls
 * OnMenuClose and deactivates the object at once.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class SubMenu : MonoBehaviour, IGameMenu
{
	[SerializeField]
	[FormerlySerializedAs("zoopClosed")]
	private bool m_ZoopClosed = true;

	protected virtual void OnEnable ()
	{
		if (VillageManager.Instance != null)
		{
			VillageManager.Instance.RegisterMenuToStack (this);
		}
	}

	protected virtual void OnDisable ()
	{
		if (VillageManager.Instance != null)
		{
			VillageManager.Instance.DeregisterMenuToStack (this);
		}
	}

	public virtual void ChangeTopConfig ()
	{
		
	}

	public virtual void CloseMenu ()
	{
		if (m_ZoopClosed)
		{
			ZoopAnimation.StartZoop(this.gameObject, false, OnMenuClose);
		}
		else
		{
			OnMenuClose();
			gameObject.SetActive (false);
		}

	}

	/// <summary>
	/// Called as soon as close animation is completed
	/// </summary>
	public virtual void OnMenuClose()
	{}
}
