using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The prefab content for a feature news item. A feature is a custom update
/// with special displaying elements.
/// </summary>
public class NewsMenuFeature : NewsMenuContent {

	[SerializeField] Text m_Date;
	[SerializeField] GameObject m_ButtonObject;
	[SerializeField] Text m_ButtonText;

	/// <summary>
	/// Initialize the feature view with the given news content.
	/// </summary>
	/// <param name="content">The news content that this view will display.</param>
	public override void Initialize(ServerObjects.News content) {
		if(content == null) {
			return;
		}
		base.Initialize(content);

		// Set up the display time here
		var dateTime = DBTimeHelper.ConvertToDateTime(content.newsEnableTime);
		// Shows month and day only, for example "03/07", with no year.
		m_Date.text = dateTime.ToString("MM/dd");

		// Set up the caption. If none, disable that UI
		if(string.IsNullOrEmpty(content.moreInfoText)) {
			m_ButtonObject.SetActive(false);
		} else {
			m_ButtonObject.SetActive(true);
			m_ButtonText.text = LocUtil.Localize("TXT_UI_Generic_More_Info_Caps");
		}

		gameObject.SetActive(true);
	}
}
