/*
 * Works out Time.timeScale from a base speed, a set of time events keyed by handle, and a pause
 * flag, and writes the result on every change. The static calls use one instance that Get creates
 * on first use. Each change goes through Apply, so the game's time scale is never left out of step
 * with the stored state.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Core
{
	/// <summary>
	/// Owns Time.timeScale: a base speed (the battle speed setting) times every running time event
	/// (slow motion), or zero while paused.
	/// </summary>
	public class TimeScaleManager
	{
		public const int INVALID_HANDLE = -1;

		private static TimeScaleManager s_Instance;

		private float m_BaseTimeScale = 1f;
		private bool m_Paused;
		private int m_NextHandle;
		private readonly Dictionary<int, float> m_Events = new Dictionary<int, float>();
		private readonly HashSet<int> m_IgnoresBase = new HashSet<int>();

		public static TimeScaleManager Get()
		{
			if (s_Instance == null)
			{
				s_Instance = new TimeScaleManager();
			}
			return s_Instance;
		}

		public static void SetBaseTimeScale(float timeScale)
		{
			Get().m_BaseTimeScale = timeScale;
			Get().Apply();
		}

		/// <summary>
		/// ignoreBaseScale makes the event's scale stand alone instead of multiplying the base.
		/// </summary>
		public static int StartTimeEvent(float timeScale, bool ignoreBaseScale)
		{
			TimeScaleManager manager = Get();
			// Handles count up from 0 and are never reused, so StartTimeEvent never returns
			// INVALID_HANDLE.
			int handle = manager.m_NextHandle++;
			// The entry must exist before UpdateTimeEvent runs, because that method ignores
			// handles it doesn't know.
			manager.m_Events[handle] = timeScale;
			UpdateTimeEvent(handle, timeScale, ignoreBaseScale);
			return handle;
		}

		public static void UpdateTimeEvent(int handle, float timeScale, bool ignoreBaseScale)
		{
			TimeScaleManager manager = Get();
			// Updating an ended or unknown handle does nothing.
			if (!manager.m_Events.ContainsKey(handle))
			{
				return;
			}
			manager.m_Events[handle] = timeScale;
			if (ignoreBaseScale)
			{
				manager.m_IgnoresBase.Add(handle);
			}
			else
			{
				manager.m_IgnoresBase.Remove(handle);
			}
			manager.Apply();
		}

		public static void EndTimeEvent(int handle)
		{
			TimeScaleManager manager = Get();
			manager.m_Events.Remove(handle);
			manager.m_IgnoresBase.Remove(handle);
			manager.Apply();
		}

		public void Pause()
		{
			m_Paused = true;
			Apply();
		}

		public void UnPause()
		{
			m_Paused = false;
			Apply();
		}

		private void Apply()
		{
			float scale = m_BaseTimeScale;
			foreach (KeyValuePair<int, float> timeEvent in m_Events)
			{
				// An event that ignores the base replaces the running product rather than
				// multiplying it. The result therefore depends on the order the dictionary yields
				// its events. For example, with base 2, a 0.5 event and then a 0.25 stand-alone
				// event give 0.25; in the other order they give 0.125.
				scale = m_IgnoresBase.Contains(timeEvent.Key) ? timeEvent.Value : scale * timeEvent.Value;
			}
			// Pausing keeps the events, so UnPause restores the same scale.
			Time.timeScale = m_Paused ? 0f : scale;
		}
	}
}
