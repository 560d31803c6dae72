/*
 * Fires the entries of an ActionData from animation and action timing: each frame it advances a
 * timer for the current layer-0 animator state and one for each action event raised through the
 * static ActionEvent, and triggers the sounds, effects, time-scale changes and camera shakes whose
 * trigger times those timers cross. StartingAction records targets and clears old event timers,
 * and EndingAction clears them. Looping sounds and effects are held in lists and removed when
 * their kill rule matches the active timers or the animator bool BattleChar.ANIMATOR_BOOL_DEAD is
 * set. One static time-scale slot is shared by all handlers, advanced in LateUpdate and expired in
 * Update.
 */
using System.Collections.Generic;
using UnityEngine;

public class ActionStateHandler : MonoBehaviour
{
	public enum ActionEvents
	{
		StartActionEvent,
		ProjectileEvent,
		HitEvent,
	}

	public class StateEventTimer
	{
		public string		m_Name				= string.Empty;
		public int			m_NameHash;
		public float		m_AnimationLength;
		public GameObject	m_EventTarget;
		/// <summary>
		/// Starting just below zero lets a trigger time of 0 fire on the first update, since
		/// CheckTriggerTime needs the previous time strictly below the trigger.
		/// </summary>
		public float		m_Time				= -Core.Util.EPSILON;
		public float		m_AnimationTime		= -Core.Util.EPSILON;

		/// <summary>
		/// Event timers leave m_AnimationLength at 0, so sounds on them fall back to elapsed time.
		/// </summary>
		public StateEventTimer( string eventName )
		{
			m_Name							= eventName;
			m_NameHash						= Animator.StringToHash( eventName );
		}

		/// <summary>
		/// Animator-state timer; the length lets UpdateStateTimer turn normalized time into
		/// seconds.
		/// </summary>
		public StateEventTimer( int stateNameHash, float animationLength )
		{
			m_Name							= "null";
			m_NameHash						= stateNameHash;
			m_AnimationLength				= animationLength;
		}
	}

	private class LoopingSound
	{
		private DarkTonic.MasterAudio.PlaySoundResult	m_PlaySoundResult	= null;
		private bool										m_KillState			= false;
		private int											m_StateNameHash		= 0;
		private float										m_FadeOutTime		= 0.1f;

		public LoopingSound( DarkTonic.MasterAudio.PlaySoundResult playSoundResult, int stateNameHash, bool killState, float fadeOutTime )
		{
			m_KillState									= killState;
			m_StateNameHash								= stateNameHash;
			m_PlaySoundResult							= playSoundResult;
			m_FadeOutTime								= fadeOutTime;
		}

		/// <summary>
		/// True when the sound should stop: with m_KillState, once the kill state's hash is among
		/// the active timers; otherwise once its own starting state has left them.
		/// </summary>
		public bool Kill( List<StateEventTimer> activeStates )
		{
			bool containsState							= activeStates.Exists( x => x.m_NameHash == m_StateNameHash );

			if ( m_KillState )
			{
				return containsState;
			}
			else
			{
				return !containsState;
			}
		}

		public void CleanUp()
		{
		    if (m_PlaySoundResult != null) Singleton<AudioManager>.Instance.StopSound(m_PlaySoundResult, m_FadeOutTime);
		}
	}

	private class LoopingEffect
	{
		private GameObject	m_Effect				= null;
		private bool		m_KillState				= false;
		private int			m_StateNameHash			= 0;

		public LoopingEffect( GameObject effect, int stateNameHash, bool killState )
		{
			m_KillState								= killState;
			m_StateNameHash							= stateNameHash;
			m_Effect								= effect;
		}

		public bool Kill( List<StateEventTimer> activeStates )
		{
			bool containsState						= activeStates.Exists( x => x.m_NameHash == m_StateNameHash );

			if ( m_KillState )
			{
				return containsState;
			}
			else
			{
				return !containsState;
			}
		}

		public void CleanUp()
		{
			if (m_Effect == null)
			{
				return;
			}

			// Stopping the systems halts emission, and destroying after the longest start lifetime
			// lets emitted particles finish; lifetimes of 0.5 and 2 give a 2 second delay.
			float killTime							= 0.0f;

			foreach( ParticleSystem particle in m_Effect.GetComponentsInChildren<ParticleSystem>() )
			{
				particle.Stop();		
				killTime							= Mathf.Max( killTime, particle.startLifetime );
			}

			Destroy( m_Effect, killTime );
		}
	}

	/// <summary>
	/// Holds one Core.TimeScaleManager handle from construction until CleanUp; the scale is Lerp(1,
	/// target, curve(timer / duration)), so a target of 0.5 with the curve at 0.5 gives 0.75.
	/// </summary>
	private class TimeScale
	{
		private bool m_UpdatedThisFrame				= false;
		private float m_Duration					= 0.0f;
		private float m_Timer						= 0.0f;
		private AnimationCurve m_FadeCurve			= null;
		private float m_TimeScale					= 1.0f;
		private int m_TimeEventHandle				= Core.TimeScaleManager.INVALID_HANDLE;

		public TimeScale(float duration, float timeScale, AnimationCurve fadeCurve)
		{
			m_Duration								= duration;
			m_TimeScale								= timeScale;
			m_FadeCurve								= fadeCurve;

			// the time scale should not be updated here as we cannot keep track of the previous time scale if this is called in LateUpdate
			timeScale								= Mathf.Lerp(1.0f, m_TimeScale, Mathf.Clamp01(m_FadeCurve.Evaluate(m_Timer / m_Duration)));
			m_TimeEventHandle						= Core.TimeScaleManager.StartTimeEvent(timeScale, false);
		}

		/// <summary>
		/// Clears the per-frame flag so the next LateUpdate advances the timer, and reports expiry
		/// once the timer passes the duration.
		/// </summary>
		public bool Update()
		{
			m_UpdatedThisFrame						= false;
			return m_Timer > m_Duration;
		}

		public void LateUpdate()
		{
			// late update is called twice for some reason so to stop double updating the time event,
			// we'll check to see if it's already updated this frame in LateUpdate.
			if (m_UpdatedThisFrame)
			{
				return;
			}
			// Every handler calls LateUpdate on this shared instance, but since Update clears the
			// flag and all Update calls run before LateUpdate, only the first call in a frame
			// advances the timer.
			m_UpdatedThisFrame						= true;

			m_Timer									+= Time.deltaTime;
			float timeScale							= Mathf.Lerp( 1.0f, m_TimeScale, Mathf.Clamp01( m_FadeCurve.Evaluate( m_Timer / m_Duration ) ) );

			timeScale						= Mathf.Max(timeScale, 0.05f);// Time Scale cannot be less than 0.05

			Core.TimeScaleManager.UpdateTimeEvent( m_TimeEventHandle, timeScale, false );
		}

		public void CleanUp()
		{
			Core.TimeScaleManager.EndTimeEvent( m_TimeEventHandle );
		}
	}

	/// <summary>
	/// Without data, timers still advance but nothing fires.
	/// </summary>
	public ActionData						m_ActionData		= null;

	/// <summary>
	/// When set, Start uses this animator instead of the BattleChar's own.
	/// </summary>
	public Animator							m_ForceUseAnimator	= null;

	private Animator						m_Animator			= null;
	private StateEventTimer					m_AnimatorStateTimer = null;
	/// <summary>
	/// Held by reference from StartingAction; used for target-spawned effects when an event carries
	/// no target of its own.
	/// </summary>
	private List<GameObject>				m_ActionTargets		= new List<GameObject>();
	/// <summary>
	/// Grows with each ActionEvent and is emptied only by StartingAction or EndingAction; a timer's
	/// index here feeds sequential effect variants.
	/// </summary>
	private List<StateEventTimer>			m_ActionEventTimers	= new List<StateEventTimer>();
	private List<LoopingEffect>				m_LoopingEffects	= new List<LoopingEffect>();
	private List<LoopingSound>				m_LoopingSounds		= new List<LoopingSound>();

	/// <summary>
	/// Static, so one scripted time scale runs across all handlers and a new one replaces any
	/// running one.
	/// </summary>
	private static TimeScale				s_TimeScale			= null;

	private bool							m_IsSoundEnabled	= true;

	public static void	StartingAction( GameObject character, List<GameObject> targets )
	{
		if (character == null)
		{
			return;
		}

		ActionStateHandler handler				= character.gameObject.GetComponent<ActionStateHandler>();
		if (handler == null)
		{
			return;
		}

		// Clearing first stops old events from firing data, and looping items tied to those event
		// states are killed on the next Update.
		EndingAction( character );

		handler.m_ActionTargets					= targets;
	}

	public static void	EndingAction( GameObject character )
	{
		if (character == null)
		{
			return;
		}

		ActionStateHandler handler				= character.gameObject.GetComponent<ActionStateHandler>();
		if (handler == null)
		{
			return;
		}

		handler.m_ActionEventTimers.Clear();
	}

	public static void ActionEvent( GameObject character, GameObject target, string actionName, ActionEvents actionEvent )
	{
		if (character == null)
		{
			return;
		}

		ActionStateHandler handler				= character.gameObject.GetComponent<ActionStateHandler>();
		if (handler == null)
		{
			return;
		}

		// The name joins action and event, such as "Slash_HitEvent", and its hash must match a
		// StateData m_StateName to fire anything.
		StateEventTimer timer					= new StateEventTimer( actionName + "_" + actionEvent.ToString() );
		timer.m_EventTarget						= target;
		handler.m_ActionEventTimers.Add( timer );
	}

	public List<StateEventTimer> GetActiveTimers()
	{
		// A copy, so callers cannot change the handler's list; the animator timer sits at the
		// index equal to the event timer count.
		List<StateEventTimer> timers			= new List<StateEventTimer>( m_ActionEventTimers );
		// we want the animator state to be updated last so we can access values once its updated by checking the index of the list
		timers.Add( m_AnimatorStateTimer );

		return timers;
	}

	public void SetAnimator( Animator animator )
	{
		m_Animator								= animator;
	}
	
	private void Start()
	{
		// Update needs both m_Animator and m_AnimatorStateTimer, and only this method creates the
		// timer, so without a BattleChar the handler stays idle even after SetAnimator.
		BattleChar actionParent					= GetComponent<BattleChar>();

		if (actionParent == null)
		{
			return;
		}

		m_Animator								= m_ForceUseAnimator != null ? m_ForceUseAnimator : GetComponent<BattleChar>().GetAnimator();
		if ( m_Animator == null )
		{
			return;
		}

		m_AnimatorStateTimer					= new StateEventTimer( m_Animator.GetCurrentAnimatorStateInfo(0).shortNameHash, m_Animator.GetCurrentAnimatorStateInfo(0).length );
	}

	/// <summary>
	/// Stops and drops every looping effect and sound; event timers and the shared time scale are
	/// left as they are.
	/// </summary>
	private void OnDisable()
	{
		foreach (LoopingEffect effect in m_LoopingEffects)
		{
			effect.CleanUp();
		}
		m_LoopingEffects.Clear();

		foreach (LoopingSound sound in m_LoopingSounds)
		{
			sound.CleanUp();
		}
		m_LoopingSounds.Clear();
	}
	
	private void Update()
	{
		if( m_Animator == null || m_AnimatorStateTimer == null || m_Animator.gameObject.activeInHierarchy == false )
		{
			return;
		}

		// A state change restarts the animator timer with the new state's length, so its trigger
		// times count from that state's start.
		if( m_AnimatorStateTimer.m_NameHash != m_Animator.GetCurrentAnimatorStateInfo(0).shortNameHash )
		{
			m_AnimatorStateTimer				= new StateEventTimer( m_Animator.GetCurrentAnimatorStateInfo(0).shortNameHash, m_Animator.GetCurrentAnimatorStateInfo(0).length );
		}

		// The animator timer gets the event count as its index, so CreateEffect counts all event
		// timers for it.
		UpdateStateTimer( m_AnimatorStateTimer, m_ActionEventTimers.Count );

		for( int i = 0; i < m_ActionEventTimers.Count; i++ )
		{
			UpdateStateTimer( m_ActionEventTimers[i], i );
		}

		for( int i = 0; i < m_LoopingSounds.Count; i++ )
		{
			if ( m_LoopingSounds[i].Kill(GetActiveTimers()) ||
				m_Animator.GetBool( BattleChar.ANIMATOR_BOOL_DEAD ) )
			{
				m_LoopingSounds[i].CleanUp();
				m_LoopingSounds.RemoveAt( i );
				// Stepping i back after RemoveAt keeps the loop on the item that shifted into this
				// slot.
				i--;
			}
		}

		for( int i = 0; i < m_LoopingEffects.Count; i++ )
		{
			if ( m_LoopingEffects[i].Kill(GetActiveTimers()) ||
				m_Animator.GetBool( BattleChar.ANIMATOR_BOOL_DEAD ) )
			{
				m_LoopingEffects[i].CleanUp();
				m_LoopingEffects.RemoveAt( i );
				i--;
			}
		}

		if( s_TimeScale != null )
		{
			// Whichever handler updates first in a frame can end an expired shared time scale.
			if( s_TimeScale.Update() )
			{
				s_TimeScale.CleanUp();
				s_TimeScale						= null;
			}
		}
	}

	private void LateUpdate()
	{
		if( s_TimeScale != null )
		{
			s_TimeScale.LateUpdate();
		}
	}

	private void UpdateStateTimer( StateEventTimer timer, int timerIndex )
	{
		// Elapsed time advances by deltaTime on every timer regardless of state.
		float lastFrameTime						= timer.m_Time;
		float thisFrameTime						= timer.m_Time + Time.deltaTime;
		timer.m_Time							= thisFrameTime;

		float lastFrameAnimTime					= timer.m_AnimationTime;
		// Reads layer 0's current state for every timer; looping states wrap to one cycle, so
		// normalized 2.25 with length 0.8 gives 0.2 seconds.
		float thisFrameAnimTime					= m_Animator.GetCurrentAnimatorStateInfo( 0 ).normalizedTime;
		if( m_Animator.GetCurrentAnimatorStateInfo( 0 ).loop )
		{
			thisFrameAnimTime					%= 1.0f;
		}
		thisFrameAnimTime						*= timer.m_AnimationLength;
		timer.m_AnimationTime					= thisFrameAnimTime;

		if ( m_ActionData == null )
		{
			return;
		}

		// Hashes each StateData name and takes the first match; timers with no entry still advance
		// but fire nothing.
		int stateDataIndex						= System.Array.FindIndex<ActionData.StateData>( m_ActionData.m_ActionStateData, x => timer.m_NameHash == Animator.StringToHash( x.m_StateName ) );
		
		if ( stateDataIndex < 0 )
		{
			return;
		}
		
		ActionData.StateData stateData			= m_ActionData.m_ActionStateData[stateDataIndex];

		// Only trigger sounds if the state is found, could re-trigger on multiple ActionStateHandlers
		foreach( ActionData.SoundData sound in stateData.m_ActionSoundData )
		{
			if( sound.m_UseAnimatorTime && timer.m_AnimationLength > 0.0f )
			{
				if( CheckTriggerTime( sound.m_TriggerTime, lastFrameAnimTime, thisFrameAnimTime ) )
				{
					TriggerSound( sound, timer );
				}
			}
			else
			{
				if( CheckTriggerTime( sound.m_TriggerTime, lastFrameTime, thisFrameTime ) )
				{
					TriggerSound( sound, timer );
				}
			}
		}

		foreach( ActionData.EffectData effect in stateData.m_ActionEffectData )
		{
			if( CheckTriggerTime( effect.m_TriggerTime, lastFrameTime, thisFrameTime ) )
			{
				TriggerEffect( effect, timer, timerIndex );
			}
		}

		foreach( ActionData.TimeScaleData timeScale in stateData.m_ActionTimeScaleData )
		{
			if( CheckTriggerTime( timeScale.m_TriggerTime, lastFrameTime, thisFrameTime ) )
			{
				TriggerTimeScale( timeScale );
			}
		}

		foreach( ActionData.CameraShakeData cameraShake in stateData.m_ActionCameraShakeData )
		{
			if( CheckTriggerTime( cameraShake.m_TriggerTime, lastFrameTime, thisFrameTime ) )
			{
				TriggerCameraShake( cameraShake );
			}
		}
	}

	private bool CheckTriggerTime( float triggerTime, float lastFrameTime, float thisFrameTime )
	{
		// The first case fires on a forward crossing; the second fires after a wrap, when time
		// went backwards and the new value already reached the trigger. With times 0.95 then 0.02,
		// a trigger of 0 fires by the second case, while a trigger of 0.1 waits for the next
		// frame's forward crossing.
		return (lastFrameTime < triggerTime && thisFrameTime >= triggerTime) || 
			   (lastFrameTime > thisFrameTime && thisFrameTime >= triggerTime);
	}

	private void TriggerSound( ActionData.SoundData soundData, StateEventTimer timer )
	{
		if (!m_IsSoundEnabled)
		{
			return;
		}

		if (soundData.m_Probability < 1.0f)
		{
			if (Random.value > soundData.m_Probability)
			{
				return;
			}
		}

		if( soundData.m_Loop )
		{
			DarkTonic.MasterAudio.PlaySoundResult result = Singleton<AudioManager>.Instance.PlaySound( soundData.m_AudioEvent, soundData.m_LoopFadeInTime, soundData.m_AppendGroundType );
			// Looping sounds are tracked so Update can stop them with the loop fade-out time;
			// one-shots are left to the audio manager.
			if( soundData.m_LoopKillStateName.Trim().Length > 0 )
			{
				// Add stateChecker that will kill looping sound according to a state
				m_LoopingSounds.Add( new LoopingSound( result, Animator.StringToHash( soundData.m_LoopKillStateName ), true, soundData.m_LoopFadeOutTime ) );
			}
			else
			{
				// Add stateChecker that will kill looping sound according to this action state
				m_LoopingSounds.Add( new LoopingSound( result, timer.m_NameHash, false, soundData.m_LoopFadeOutTime ) );
			}
		}
		else
		{
			Singleton<AudioManager>.Instance.PlaySoundAndForget( soundData.m_AudioEvent, soundData.m_AppendGroundType );
		}
	}

	private void TriggerEffect( ActionData.EffectData effectData, StateEventTimer timer, int timerIndex )
	{
		if ( !effectData.m_SpawnOnTarget )
		{
			CreateEffect( effectData, transform, timer, timerIndex );
			return;
		}

		// Create effect on target
		if ( timer.m_EventTarget == null )
		{
			foreach( GameObject actionTarget in m_ActionTargets )
			{
				if (actionTarget == null)
				{
					Debug.LogError("ActionStateHandler.TriggerEffect: Null element in action targets list.", null);
					continue;
				}
				CreateEffect( effectData, actionTarget.transform, timer, timerIndex );
			}
		}
		else
		{
			CreateEffect( effectData, timer.m_EventTarget.transform, timer, timerIndex );
		}
	}

	private void TriggerTimeScale( ActionData.TimeScaleData timeScaleData )
	{
		// Can't overlap scripted TimeScales, so just kill any current scripted time scales
		if( s_TimeScale != null )
		{
			s_TimeScale.CleanUp();
			s_TimeScale						= null;
		}
		// The constructor starts a time event at the curve's start value straight away.
		s_TimeScale							= new TimeScale( timeScaleData.m_Duration, timeScaleData.m_TimeScale, timeScaleData.m_FadeCurve );
	}

	private void TriggerCameraShake( ActionData.CameraShakeData cameraShakeData )
	{
		CameraMovementController.Instance().StartShake( cameraShakeData.m_Strength, cameraShakeData.m_Duration, 0.0f );
	}


	private void CreateEffect( ActionData.EffectData effectData, Transform rootTransform, StateEventTimer timer, int timerIndex )
	{
		Transform spawnOnTransform					= rootTransform;
		// An empty locator name spawns on the root; a name not found under it gives null and skips
		// the spawn.
		if( effectData.m_SpawnLocatorName.Length > 0 )
		{
			spawnOnTransform						= Core.Util.FindInTransformChildren( rootTransform, effectData.m_SpawnLocatorName );
		}

		if ( spawnOnTransform == null )
		{
			return;
		}

		int effectVariantIndex						= Random.Range( 0, effectData.m_EffectVariantPrefabs.Length );

		// Counts earlier event timers with the same hash, so three repeats of one event with two
		// variants pick variants 0, 1, 0.
		if( effectData.m_SequentialVariants )
		{
			effectVariantIndex						= 0;
			for( int i = 0; i < timerIndex; ++i )
			{
				if( m_ActionEventTimers[i].m_NameHash == timer.m_NameHash )
				{
					++effectVariantIndex;
				}
			}
			effectVariantIndex						%= effectData.m_EffectVariantPrefabs.Length;
		}

		GameObject effectPrefab						= effectData.m_EffectVariantPrefabs[effectVariantIndex];

		if( effectPrefab == null)
		{
			return;
		}

		GameObject effect							= Object.Instantiate( effectPrefab );
		effect.transform.position					= spawnOnTransform.position;
		effect.transform.rotation					= spawnOnTransform.rotation;
		SetupCharacterCamera( effect );
		if( effectData.m_SpawnAsChild )
		{
			// Parent is set after the world position and rotation, and Unity keeps the world pose
			// when reparenting, so the effect stays on the locator.
			effect.transform.parent					= spawnOnTransform;
		}

		if( effectData.m_Loop )
		{
			if( effectData.m_LoopKillStateName.Trim().Length > 0 )
			{
				// Add stateChecker that will kill looping effect according to a state
				m_LoopingEffects.Add( new LoopingEffect( effect, Animator.StringToHash( effectData.m_LoopKillStateName ), true ) );
			}
			else
			{
				// Add stateChecker that will kill looping effect according to this action state
				m_LoopingEffects.Add( new LoopingEffect( effect, timer.m_NameHash, false ) );
			}
		}
		else
		{
			// Non-looping effects are destroyed after m_LifeTime seconds; looping ones live until
			// their kill rule matches or OnDisable runs.
			Destroy( effect, effectData.m_LifeTime );
		}
	}

	public void SetupCharacterCamera(GameObject effect)
	{
		// Reads m_Animator, so an animator must be set; each facing component in the effect gets
		// the character's camera.
		BattleChar battleChar = m_Animator.GetComponentInParent<BattleChar>();
		if (battleChar == null || battleChar.characterCamera == null)
		{
			return;
		}

		// AlwaysFaceCamera
		AlwaysFaceCamera[] afcArray = effect.GetComponentsInChildren<AlwaysFaceCamera>();
		foreach (AlwaysFaceCamera afc in afcArray)
		{
			afc.m_Camera = battleChar.characterCamera;
		}
		// AlwaysMatchCameraRotation
		AlwaysMatchCameraRotation[] mcrArray = effect.GetComponentsInChildren<AlwaysMatchCameraRotation>();
		foreach (AlwaysMatchCameraRotation mcr in mcrArray)
		{
			mcr.m_Camera = battleChar.characterCamera;
		}
		// Billboard
		Billboard[] bbArray = effect.GetComponentsInChildren<Billboard>();
		foreach (Billboard bb in bbArray)
		{
			bb.m_Camera = battleChar.characterCamera;
		}
	}

	public void SetSoundsEnabled( bool enabled )
	{
		m_IsSoundEnabled			= enabled;

		if (!enabled)
		{
			// Stepping i back after RemoveAt keeps i at 0, so every looping sound is stopped and
			// removed; enabling again does not restart them.
			for( int i = 0; i < m_LoopingSounds.Count; ++i)
			{
				m_LoopingSounds[i].CleanUp();
				m_LoopingSounds.RemoveAt(i);
				i--;
			}
		}
	}
}
