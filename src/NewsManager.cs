using System;
using System.Collections.Generic;
using System.Linq;
using ServerObjects;
using UnityEngine;

/// <summary>
/// The news the server has for the player, in the player's language, with their images loaded
/// before the news screen opens.
/// </summary>
public class NewsManager : Singleton<NewsManager>
{
	static List<News> s_News;
	static Dictionary<string, Sprite> s_Sprites = new Dictionary<string, Sprite>();

	/// <summary>
	/// Replaces the news with the server's and loads their images; onComplete runs either way.
	/// </summary>
	public static void CheckForNews(Action onComplete = null)
	{
		string lang = PlayerPrefs.GetString("I2 Language", string.Empty);
		if (string.IsNullOrEmpty(lang))
			lang = Application.systemLanguage.ToString();
		ServerManager.Instance.SendMSG_GetNews(lang, resp =>
		{
			if (resp != null && resp.success && resp.news != null)
			{
				s_News = resp.news.ToList();
				foreach (News n in s_News)
				{
					Load(n.mainImage);
					Load(n.moreInfoImage);
				}
			}
			if (onComplete != null)
				onComplete();
		});
	}

	public static List<News> GetNews()
	{
		return s_News;
	}

	public static News GetNewsByID(string id)
	{
		return s_News == null ? null : s_News.FirstOrDefault(n => n.id == id);
	}

	public static void MarkNewsRead(string id)
	{
		News n = GetNewsByID(id);
		if (n == null || n.isRead)
			return;
		n.isRead = true;
		ServerManager.Instance.SendMSG_NewsRead(new string[] { id });
	}

	/// <summary>true when every image the news names is loaded.</summary>
	public static bool AllSpritesLoaded()
	{
		return s_News == null || s_News.All(n => Loaded(n.mainImage) && Loaded(n.moreInfoImage));
	}

	static bool Loaded(string path)
	{
		return string.IsNullOrEmpty(path) || s_Sprites.ContainsKey(path);
	}

	/// <summary>The image at the path, loaded once and kept; null for an empty path.</summary>
	public Sprite GetSprite(string path)
	{
		return Load(path);
	}

	static Sprite Load(string path)
	{
		if (string.IsNullOrEmpty(path))
			return null;
		Sprite sprite;
		if (!s_Sprites.TryGetValue(path, out sprite))
			s_Sprites[path] = sprite = Resources.Load<Sprite>(path);
		return sprite;
	}
}
