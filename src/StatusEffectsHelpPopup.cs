using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class StatusEffectsHelpPopup : MonoBehaviour 
{
	public GameObject popup;
	public GameObject positiveGroup;
	public GameObject negativeGroup;
	public GameObject lightRow;
	public GameObject darkRow;

	public Button 	closeButton;

	// Use this for initialization
	void Awake () 
	{
		closeButton.onClick.AddListener(()=>Hide());	
	}
	
	/// <summary>
	/// Activates the popup and fades its CanvasGroup back in from transparent, also while paused.
	/// </summary>
	public void Show()
	{
		gameObject.SetActive(true);
		CanvasGroup can = GetComponent<CanvasGroup>();
		can.alpha = 0.0f;
		can.DOFade(1.0f, 0.2f).SetUpdate(true);
	}

	/// <summary>
	/// Fades the popup's CanvasGroup out over 0.2 seconds and only deactivates it once the fade
	/// finishes.
	/// </summary>
	public void Hide()
	{
		CanvasGroup can = GetComponent<CanvasGroup>();
		// SetUpdate(true) lets the fade run while time scale is zero, so the popup can still close
		// when the game is paused.
		can.DOFade(0.0f, 0.2f).SetUpdate(true).OnComplete(()=>
		{
			gameObject.SetActive(false);

		});
	}

	void are()
	{
		gameObject.SetActive(false);
	}

}
