using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// News prefab for more info used to display more information from the News
/// item.
/// </summary>
public class NewsMoreInfo : MonoBehaviour {
	// For the more info description
	[SerializeField] Text m_TitleText;
	[SerializeField] Text m_DateText;
	[SerializeField] Text m_BodyText;
	[SerializeField] Image m_MainImage;

	/// <summary>
	/// Initialize the more info page with the given news object.
	/// </summary>
	/// <param name="content"></param>
	public void Initialize(ServerObjects.News content) {
		if(content == null) {
			return;
		}

		// Get the generic news object at the start
		m_TitleText.text = content.title;
		m_BodyText.text = content.moreInfoText;
		// An empty path or an unresolved sprite leaves the previous image in place.
		LoadSprite(m_MainImage, content.moreInfoImage);

		var dateTime = DBTimeHelper.ConvertToDateTime(content.newsEnableTime);
		// Uses the device culture's short date format, unlike the fixed "MM/dd" in the feature
		// view.
		m_DateText.text = dateTime.ToShortDateString();

		gameObject.SetActive(true);
	}

	/// <summary>
	/// Given an Image UI element and a sprite resource path, load the sprite
	/// from the resource database and assign it to the image.
	/// </summary>
	/// <param name="image">Image component of the UI object.</param>
	/// <param name="path">Resource path of the sprite to set.</param>
	private void LoadSprite(Image image, string path) {
		// Only load the image if its not already filled in
		if(!string.IsNullOrEmpty(path)) {
			var sprite = Singleton<NewsManager>.Instance.GetSprite(path);
			if(sprite != null) {
				image.sprite = sprite;
			}
		}
	}

	/// <summary>
	/// Close the more info scene.
	/// </summary>
	public void OnExitClicked() {
		// The main mail menu is revealed before this page hides itself.
		VillageManager.TryGetMenu<menu_Mail>().RevealMainMenu();
		gameObject.SetActive(false);
	}
}
