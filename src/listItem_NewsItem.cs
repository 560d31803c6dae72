/*
 * Fills a news list row from a server news record and keeps one row selected across all rows
 * through the static s_SelectedItem. Initialize maps the news type to a filter, shows or hides the
 * date, and selects itself if nothing is selected yet. OnSelected deselects the previous row,
 * marks itself, hides its unread badge and asks the mail menu to show the news page.
 */
using System;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class listItem_NewsItem : MonoBehaviour
{
	[SerializeField]
	private Text m_Title;

	[SerializeField]
	private Text m_SubTitle;

	[SerializeField]
	private Text m_Date;

	[SerializeField]
	private Image m_Border;

	[SerializeField]
	private Image m_UnreadBadge;

	private bool m_IsSelected;

	private string m_ID;

	/// <summary>
	/// Shared by every news row and only assigned in OnSelected, so the first row initialized while
	/// it is null becomes the selection.
	/// </summary>
	public static listItem_NewsItem s_SelectedItem = null;

	private menu_Mail.NewsFilterType m_NewsType;

	public string GetID()
	{
		return this.m_ID;
	}

	public menu_Mail.NewsFilterType GetNewsType()
	{
		return this.m_NewsType;
	}

	public void Initialize(ServerObjects.News news)
	{
		this.m_ID = news.id;
		this.m_Title.text = news.title;
		this.m_SubTitle.text = news.subtitle;
		if (!string.IsNullOrEmpty(news.newsSubtitleColor))
		{
			this.m_SubTitle.color = ColorConstants.FromHex(news.newsSubtitleColor);
		}
		// Any type other than event, hero or shop, including null, falls back to the News filter.
		if (news.newsType == "event")
		{
			this.m_NewsType = menu_Mail.NewsFilterType.Events;
		}
		else if (news.newsType == "hero")
		{
			this.m_NewsType = menu_Mail.NewsFilterType.Heroes;
		}
		else if (news.newsType == "shop")
		{
			this.m_NewsType = menu_Mail.NewsFilterType.Shop;
		}
		else
		{
			this.m_NewsType = menu_Mail.NewsFilterType.News;
		}
		// A zero or negative enable time hides the date label instead of formatting it.
		if (news.newsEnableTime <= 0L)
		{
			this.m_Date.gameObject.SetActive(false);
		}
		else
		{
			DateTime dateTime = DBTimeHelper.ConvertToDateTime(news.newsEnableTime);
			this.m_Date.text = dateTime.ToString("MM/dd");
			this.m_Date.gameObject.SetActive(true);
		}
		if (listItem_NewsItem.s_SelectedItem == null)
		{
			this.OnSelected();
		}
		else
		{
			this.Deselect();
		}
		// Read items hide the badge here; an unread item keeps the badge's current state unless
		// OnSelected hides it.
		if (news.isRead)
		{
			this.m_UnreadBadge.gameObject.SetActive(false);
		}
		base.gameObject.SetActive(true);
	}

	public void OnSelected()
	{
		if (listItem_NewsItem.s_SelectedItem != null)
		{
			listItem_NewsItem.s_SelectedItem.Deselect();
		}
		this.m_Border.gameObject.SetActive(true);
		this.m_IsSelected = true;
		listItem_NewsItem.s_SelectedItem = this;
		this.m_UnreadBadge.gameObject.SetActive(false);
		VillageManager.TryGetMenu<menu_Mail>().ShowNewsPage();
	}

	public void Deselect()
	{
		this.m_Border.gameObject.SetActive(false);
		this.m_IsSelected = false;
	}
}
