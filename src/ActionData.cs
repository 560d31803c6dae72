/*
 * Serialized timing data: each StateData names an animator state or action event and lists sounds,
 * particle effects, time-scale changes and camera shakes, each with a trigger time in seconds.
 * ActionStateHandler finds a StateData by hashing m_StateName with Animator.StringToHash and fires
 * each entry whose trigger time its timer crosses. Every entry type's Clone copies its settings
 * under the name plus "(Copy)" with the hidden flags set, and CompareTo orders entries by trigger
 * time.
 */
using UnityEngine;
using System;

[System.Serializable]
public class ActionData : ScriptableObject
{
	[System.Serializable]
	public class SoundData : System.IComparable
	{
		[HideInInspector]
		public bool	  m_Initialized		= false;
		[HideInInspector]
		public bool	  m_Foldout			= false;
		public string m_Name			= string.Empty;

		public float m_TriggerTime		= 0.0f;

		/// <summary>
		/// Measures the trigger against the animator's normalized time times the timer's animation
		/// length; event timers have length 0, so they always use elapsed time.
		/// </summary>
		public bool  m_UseAnimatorTime	= false;

		public bool	 m_Loop				= false;
		public float m_LoopFadeInTime	= 0.1f;
		public float m_LoopFadeOutTime	= 0.1f;
		/// <summary>
		/// Blank stops the loop once its starting state leaves the active timers; a name stops it
		/// once that named state becomes active.
		/// </summary>
		public string m_LoopKillStateName = string.Empty;

		public string m_AudioEvent;
		public bool   m_AppendGroundType= false;
		/// <summary>
		/// Below 1, the trigger is skipped when Random.value exceeds it, so 0.25 plays about one
		/// time in four.
		/// </summary>
		public float  m_Probability		= 1.0f;

		public SoundData Clone()
		{
			SoundData sound				= new SoundData();

			sound.m_Name				= m_Name + "(Copy)";
			sound.m_Initialized			= true;
			sound.m_Foldout				= true;
			sound.m_TriggerTime			= m_TriggerTime;
			sound.m_UseAnimatorTime		= m_UseAnimatorTime;
			sound.m_Loop				= m_Loop;
			sound.m_LoopFadeInTime		= m_LoopFadeInTime;
			sound.m_LoopFadeOutTime		= m_LoopFadeOutTime;
			sound.m_LoopKillStateName	= m_LoopKillStateName;
			sound.m_AudioEvent			= m_AudioEvent;
			sound.m_AppendGroundType	= m_AppendGroundType;
			sound.m_Probability			= m_Probability;

			return sound;
		}

		public int CompareTo(object obj)
		{
			SoundData data = (SoundData)obj;
			return m_TriggerTime.CompareTo(data.m_TriggerTime);
		}
	}

	[System.Serializable]
	public class EffectData : System.IComparable
	{
		[HideInInspector]
		public bool	  m_Initialized			= false;
		[HideInInspector]
		public bool	  m_Foldout				= false;
		public string m_Name				= string.Empty;

		public float m_TriggerTime			= 0.0f;
		public bool  m_Loop					= false;
		public string m_LoopKillStateName	= string.Empty;
		public float m_LifeTime				= 1.0f;
		public GameObject[] m_EffectVariantPrefabs = new GameObject[1];
		/// <summary>
		/// Picks variants by how many earlier event timers share the state hash, so three repeats
		/// with two prefabs use 0, 1, 0.
		/// </summary>
		public bool  m_SequentialVariants	= false;
		public bool  m_SpawnOnTarget		= false;
		public bool	 m_SpawnAsChild			= false;
		/// <summary>
		/// Child transform to spawn on; empty uses the spawn root, and a name not found skips the
		/// spawn.
		/// </summary>
		public string m_SpawnLocatorName	= string.Empty;

		public EffectData Clone()
		{
			EffectData sound				= new EffectData();

			sound.m_Name					= m_Name + "(Copy)";
			sound.m_Initialized				= true;
			sound.m_Foldout					= true;
			sound.m_TriggerTime				= m_TriggerTime;
			sound.m_Loop					= m_Loop;
			sound.m_LoopKillStateName		= m_LoopKillStateName;
			sound.m_LifeTime				= m_LifeTime;
			sound.m_SequentialVariants		= m_SequentialVariants;
			// A new array, so editing the clone's list leaves the original's alone; the prefabs
			// themselves are shared.
			sound.m_EffectVariantPrefabs	= new GameObject[m_EffectVariantPrefabs.Length];
			for( int i = 0; i < m_EffectVariantPrefabs.Length; ++i )
			{
				sound.m_EffectVariantPrefabs[i] = m_EffectVariantPrefabs[i];
			}
			sound.m_SpawnOnTarget			= m_SpawnOnTarget;
			sound.m_SpawnAsChild			= m_SpawnAsChild;
			sound.m_SpawnLocatorName		= m_SpawnLocatorName;

			return sound;
		}

		public int CompareTo(object obj)
		{
			EffectData data = (EffectData)obj;
			return m_TriggerTime.CompareTo(data.m_TriggerTime);
		}
	}

	[System.Serializable]
	public class TimeScaleData : System.IComparable
	{
		[HideInInspector]
		public bool	  m_Initialized		= false;
		[HideInInspector]
		public bool	  m_Foldout			= false;
		public string m_Name			= string.Empty;
		
		public float m_TriggerTime		= 0.0f;

		public float m_Duration			= 1.0f;
		public float m_TimeScale		= 0.5f;
		/// <summary>
		/// Weight between normal speed and m_TimeScale over normalized duration; the default flat
		/// curve at 1 keeps the full change throughout.
		/// </summary>
		public AnimationCurve m_FadeCurve = new AnimationCurve( new Keyframe(0.0f, 1.0f), new Keyframe( 1.0f, 1.0f ) );

		public TimeScaleData Clone()
		{
			TimeScaleData sound			= new TimeScaleData();
			
			sound.m_Name				= m_Name + "(Copy)";
			sound.m_Initialized			= true;
			sound.m_Foldout				= true;
			sound.m_TriggerTime			= m_TriggerTime;
			sound.m_Duration			= m_Duration;
			sound.m_TimeScale			= m_TimeScale;
			// AnimationCurve is a reference type, so clone and original share one curve and key
			// edits show in both.
			sound.m_FadeCurve			= m_FadeCurve;
			
			return sound;
		}

		public int CompareTo(object obj)
		{
			TimeScaleData data = (TimeScaleData)obj;
			return m_TriggerTime.CompareTo(data.m_TriggerTime);
		}
	}

	[System.Serializable]
	public class CameraShakeData : System.IComparable
	{
		[HideInInspector]
		public bool	  m_Initialized		= false;
		[HideInInspector]
		public bool	  m_Foldout			= false;
		public string m_Name			= string.Empty;
		
		public float m_TriggerTime		= 0.0f;
		
		public float m_Strength			= 1.0f;
		public float m_Duration			= 0.5f;
		
		public CameraShakeData Clone()
		{
			CameraShakeData cameraShake	= new CameraShakeData();
			
			cameraShake.m_Name			= m_Name + "(Copy)";
			cameraShake.m_Initialized	= true;
			cameraShake.m_Foldout		= true;
			cameraShake.m_TriggerTime	= m_TriggerTime;
			cameraShake.m_Strength		= m_Strength;
			cameraShake.m_Duration		= m_Duration;
			
			return cameraShake;
		}
		
		public int CompareTo(object obj)
		{
			CameraShakeData data = (CameraShakeData)obj;
			return m_TriggerTime.CompareTo(data.m_TriggerTime);
		}
	}

	[System.Serializable]
	public class StateData
	{
		[HideInInspector]
		public bool m_Foldout					= false;

		/// <summary>
		/// Hashed and compared to timer hashes: an animator state short name, or an action name
		/// plus "_" plus an ActionEvents name.
		/// </summary>
		public string m_StateName				= string.Empty;

		public SoundData[] m_ActionSoundData	= new SoundData[0];
		public EffectData[] m_ActionEffectData	= new EffectData[0];
		public TimeScaleData[] m_ActionTimeScaleData = new TimeScaleData[0];
		public CameraShakeData[] m_ActionCameraShakeData = new CameraShakeData[0];
	}

	public StateData[] m_ActionStateData		= new StateData[0];
}
