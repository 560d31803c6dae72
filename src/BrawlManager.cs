using System;
using ServerObjects;
using UnityEngine;

/// <summary>
/// Fetches and keeps the player's current brawl and PvP opponent, and fetches the ended brawl
/// whose rewards are due.
/// </summary>
public class BrawlManager : Singleton<BrawlManager>
{
	Brawl m_Brawl;
	ServerObj_Response m_Opponent;

	/// <summary>
	/// The current brawl: the kept one when useCache is set and one is kept, else the server's,
	/// which is kept. The callback gets null when there is none; onFailure runs when the call fails.
	/// </summary>
	public void GetBrawl(Action<Brawl> onReceived = null, Action onFailure = null, bool useCache = true)
	{
		if (useCache && m_Brawl != null)
		{
			if (onReceived != null)
				onReceived(m_Brawl);
			return;
		}
		ServerManager.Instance.SendMSG_pvpGetBrawl(resp =>
		{
			bool ok = resp != null && resp.success;
			if (ok && resp.brawl != null)
			{
				m_Brawl = resp.brawl;
				m_Brawl.parentResponse = resp;
			}
			if (!ok && onFailure != null)
				onFailure();
			if (onReceived != null)
				onReceived(ok ? resp.brawl : null);
		});
	}

	public Brawl GetBrawlCache()
	{
		return m_Brawl;
	}

	/// <summary>The kept brawl, one the player was in, has ended.</summary>
	public bool AreBrawlRewardsReady()
	{
		return m_Brawl != null && m_Brawl.tier > 0 && m_Brawl.end > 0 && m_Brawl.secondsUntilEnd <= 0;
	}

	/// <summary>The ended brawl was the last week of its season.</summary>
	public bool AreSeasonRewardsReady()
	{
		return AreBrawlRewardsReady() && m_Brawl.season != null && m_Brawl.season.ID > 0 && m_Brawl.week >= m_Brawl.season.StartWeek + m_Brawl.season.WeeksPerSeason - 1;
	}

	/// <summary>
	/// Fetches the ended brawl (and its season) for the end screens; the kept brawl is dropped.
	/// </summary>
	public void GetEndedBrawl(Action<ServerObj_Response> onReceived)
	{
		ServerManager.Instance.SendMSG_getEndedBrawl(resp =>
		{
			if (resp != null && resp.success)
				m_Brawl = null;
			if (onReceived != null)
				onReceived(resp);
		});
	}

	/// <summary>The kept opponent, or the server's when none is kept.</summary>
	public void UpdateOpponent(Action<ServerObj_Response> onReceived)
	{
		if (m_Opponent != null)
		{
			onReceived(m_Opponent);
			return;
		}
		ServerManager.Instance.SendMSG_pvpGetOpponents(resp =>
		{
			KeepOpponent(resp);
			onReceived(resp);
		});
	}

	/// <summary>Buys a new opponent (the server takes the coins).</summary>
	public void NewOpponent(Action<ServerObj_Response> onReceived)
	{
		ServerManager.Instance.SendMSG_pvpRefreshOpponents(resp =>
		{
			KeepOpponent(resp);
			onReceived(resp);
		});
	}

	void KeepOpponent(ServerObj_Response resp)
	{
		if (resp != null && resp.success && resp.oppData != null)
			m_Opponent = resp;
	}

	public void ClearCachedOpponent()
	{
		m_Opponent = null;
	}

	/// <summary>
	/// Each refresh of the week costs "pvp new opponent cost" more coins than the one before.
	/// </summary>
	public static int CalculateNewOpponentCost(int refreshCount)
	{
		return GSProperties.ByIdAsInt("pvp new opponent cost") * (Mathf.Max(0, refreshCount) + 1);
	}
}
