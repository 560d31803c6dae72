/*
 * Drives a battle's movement along rails: one player controller on the authored player rail, and
 * one generated opponent rail plus controller per wave. Awake builds the player controller, and
 * Start places the camera once a main camera exists. Adding characters grows the opponent lists on
 * demand and picks formations from the loaded settings by map, side, boss flag and member count.
 * StartPlayerMovement advances m_CurrentWaveIndex and moves the camera to the end of the player's
 * segment. Update then starts the wave's opponents so they arrive with the player, or, on the boss
 * wave, fires the boss intro ready and start steps from the player's remaining travel time.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Core;

public class RailManager : MonoBehaviour
{
	private static readonly string RAIL_MOVEMENT_SETTINGS_PATH = "ResourcesBlitz/RailMovementSettings/RailMovementSettings";
	private static readonly int PLAYER_MOVEMENT_DELAY		= 0;
	private static readonly int ENEMY_MOVEMENT_DELAY		= 0;
	public static readonly float BOSSINTRO_READY_TIME 		= 3.5f;
	public static readonly float BOSSINTRO_START_TIME 		= 0.25f;
	/// <summary>
	/// Also the floor on every returned wait time.
	/// </summary>
	private static readonly float MIN_TRANSITION_DURATION	= 2.0f; // seconds to delay the next movement

	public int m_MapID								= -1;
	public float m_EnemyRailLength					= 10.0f;
	public Rail m_PlayerRail						= null;

	[NonSerialized]
	public RailMovementSettings2 m_RailMovementSettings	= null;

	private CharacterMovementController m_PlayerController	= null;
	/// <summary>
	/// Indexed by wave: controller n carries wave n's opponents. Delayed-entry controllers are
	/// appended to the same list.
	/// </summary>
	private List<CharacterMovementController> m_OpponentControllers	= new List<CharacterMovementController>( 20 );
	private CameraMovementController m_CameraController		= null;
	
	/// <summary>
	/// Only generated opponent rails are added here; delayed-entry rails are not, so this list can
	/// be shorter than m_OpponentControllers.
	/// </summary>
	private List<Rail> m_OpponentRails						= new List<Rail>();
	/// <summary>
	/// Stays -1 until AddOpponentBoss records the wave that holds the boss.
	/// </summary>
	private int m_BossWaveIndex 							= -1;
	private int m_CurrentWaveIndex 							= 0;
	private bool m_BossIntroReady							= false;
	private bool m_BossIntroStarted							= false;

	/// <summary>
	/// Set by each movement start, but counted down only in Update on the boss wave, where it holds
	/// back the intro triggers.
	/// </summary>
	private float m_MinTransitionTimer						= 0.0f;


	public static RailMovementSettings2 LoadRailMovementSettings()
	{
		RailMovementSettings2 settings = Resources.Load<RailMovementSettings2>( RAIL_MOVEMENT_SETTINGS_PATH);
		if( settings == null ) {
			Debug.LogError( string.Format( 
				"RailManager.LoadRailMovementSettings: Failed to load settings file at resources path {0}."
				, RAIL_MOVEMENT_SETTINGS_PATH ) );
		}
		return settings;
	}

	public bool IsBossWave( int waveIndex ) {
		return m_BossWaveIndex == waveIndex;
	}

	public void LoadSettings() {
		if( m_RailMovementSettings == null ) {
			m_RailMovementSettings = RailManager.LoadRailMovementSettings();
		}
	}

	public SimpleTransform GetCurrentEnemyControllerOrientation()
	{
		return new SimpleTransform( m_OpponentControllers[m_CurrentWaveIndex].transform );
	}

	public SimpleTransform GetCurrentPlayerControllerOrientation()
	{
		return new SimpleTransform( m_PlayerController.transform );
	}

	public CharacterMovementController GetPlayerMovementController() {
		return m_PlayerController;
	}

	public CharacterMovementController GetOpponentMovementController( int controllerIndex ) {
		if( controllerIndex < 0 || controllerIndex >= m_OpponentControllers.Count ) {
			return null;
		}
		return m_OpponentControllers[controllerIndex];
	}
	
	/// <summary>
	/// Adds the member to the player controller first, so the formation is chosen for the count
	/// that includes them. The member is then removed so the slot stays empty but keeps its world
	/// position. A new single-slot rail ending at that position carries the member in, on a
	/// controller appended to m_OpponentControllers.
	/// </summary>
	public void AddDelayedEntryPlayerCharacter( Transform member, int positionIndex)
	{
		m_PlayerController.AddMember( member, positionIndex );
		UpdateControllerFormation( m_PlayerController, true, m_BossWaveIndex == m_CurrentWaveIndex );
		
		// remove from playercontroller
		m_PlayerController.RemoveMemberAtPosition( positionIndex );

		// set the base for delayed entry
		Vector3 destination	= m_PlayerController.GetWorldPositionForIndex( positionIndex );
		int delayedEntryIndex = GenerateDelayedEntryRail( destination );

		
		// add to the delayed entry controller
		m_OpponentControllers[delayedEntryIndex].AddMember( member, 0 );

		m_PlayerController.SnapMembersToPositions();
	}

	public void AddPlayerCharacter( Transform member, int positionIndex )
	{
		m_PlayerController.AddMember( member, positionIndex );
		UpdateControllerFormation( m_PlayerController, true, m_BossWaveIndex == m_CurrentWaveIndex );
		m_PlayerController.SnapMembersToPositions();
	}

	/// <summary>
	/// Creates any missing opponent rails up to controllerIndex, then refreshes the formation for
	/// the new member count. The boss formation is used only when this controller is the boss wave.
	/// </summary>
	public void AddOpponentCharacter( int controllerIndex, Transform member, int positionIndex
		, bool delayedEntry = false ) 
	{
		// add new rails to go through wave index
		GenerateNeededOpponentRails( controllerIndex );
		
		m_OpponentControllers[controllerIndex].AddMember( member, positionIndex );
		UpdateControllerFormation( m_OpponentControllers[controllerIndex], false, m_BossWaveIndex == controllerIndex );
		m_OpponentControllers[controllerIndex].SnapMembersToPositions();
		
	}

	/// <summary>
	/// Marks the player rail as a boss rail, so its last segment index resolves to the boss
	/// segment, and builds that segment. If the wave's rail already existed, it is rebuilt so its
	/// anchor moves to the end of the boss segment.
	/// </summary>
	public void AddOpponentBoss( int controllerIndex, Transform member, int positionIndex )
	{
		if( m_BossWaveIndex > 0 ) {
			Debug.LogError( gameObject.name + "." + GetType().Name + ".AddBoss: Cannot add "
				+ member.gameObject.name + " as a second boss.", null );
			AddOpponentCharacter( controllerIndex, member, positionIndex );
			return;
		}

		m_BossWaveIndex = controllerIndex;
		m_PlayerRail.mBossRail = true;
		m_PlayerRail.BuildBossSegment();
		if( !GenerateNeededOpponentRails( m_BossWaveIndex ) ) {
			ReGenerateOpponentBossRail( m_BossWaveIndex );
		}
	
		
		m_OpponentControllers[controllerIndex].AddMember( member, positionIndex );
		UpdateControllerFormation( m_OpponentControllers[controllerIndex], false, true );
		
		m_OpponentControllers[controllerIndex].IncrementSegmentIndex();

		
		
		m_OpponentControllers[controllerIndex].SnapMembersToPositions();
	}

	/// <summary>
	/// Camera target and durations are taken before m_CurrentWaveIndex advances, and the opponent
	/// lookup uses the advanced index.
	/// </summary>
	public float StartPlayerMovement()
	{
		m_MinTransitionTimer = MIN_TRANSITION_DURATION;
		SimpleTransform waypointOrientation	= m_PlayerController.CalculateSegmentEndOrientation();
		CameraOrientation2 cameraOrientation = m_RailMovementSettings.FindCameraOrientation( m_MapID, false );
		SimpleTransform worldCameraOrientation = CalculateCameraOrientation( waypointOrientation
			, cameraOrientation.m_CameraPositionOffset, cameraOrientation.m_CameraLookPointOffset );
		m_CurrentWaveIndex++;
		m_PlayerController.StartMovement( PLAYER_MOVEMENT_DELAY );
		m_CameraController.StartTransition( worldCameraOrientation, m_PlayerController.GetMovementDuration()
			, m_RailMovementSettings.m_CameraMotionCurve );
		m_CameraController.StartLookAt( m_PlayerController.transform, cameraOrientation.m_CameraLookPointOffset
			, m_PlayerController.GetMovementDuration(), 0.25f );
		m_CameraController.BlendFOV( cameraOrientation.m_FieldOfView, m_PlayerController.GetMovementDuration()
			, false, m_RailMovementSettings.m_CameraMotionCurve );

		float waitDelay = m_PlayerController.GetMovementDuration();
		if( m_CurrentWaveIndex < m_OpponentControllers.Count ) {
			// Waits for the slower of player and next-wave opponent, plus one second. Example:
			// player 4s and opponent 3s give 5s. The value is then floored at
			// MIN_TRANSITION_DURATION.
			waitDelay = Mathf.Max( waitDelay,  m_OpponentControllers[m_CurrentWaveIndex].GetMovementDuration() ) + 1.0f;
			if (DialogueManager.Get() != null)
				DialogueManager.Get().TransitionStarting (m_PlayerController.GetMovementDuration () - m_OpponentControllers [m_CurrentWaveIndex].GetMovementDuration ());
		}
		return Mathf.Max( waitDelay, MIN_TRANSITION_DURATION );
	}

	/// <summary>
	/// Returns the opponent's travel time, at least 2 seconds. An out-of-range index logs and
	/// returns 0.
	/// </summary>
	public float StartOpponentMovement( int controllerIndex )
	{
		if( controllerIndex < 0 || controllerIndex >= m_OpponentControllers.Count
			) {
			Debug.LogError("RailManager.StartOpponentMovement: ", null );
			return 0.0f;
		}
		m_MinTransitionTimer = MIN_TRANSITION_DURATION;
		m_OpponentControllers[controllerIndex].StartMovement( 0 );
		if (BattleManager.Instance () != null && BattleManager.Instance ().loadingComplete && DialogueManager.Get () != null)
			DialogueManager.Get ().BattleStarting ();
		return Mathf.Max( m_OpponentControllers[controllerIndex].GetMovementDuration(), MIN_TRANSITION_DURATION );
	}

	/// <summary>
	/// Moves the most recently appended controller, which may be a delayed-entry one rather than a
	/// wave.
	/// </summary>
	public float EnterFromOffscreen()
	{
		int controllerIndex	= m_OpponentControllers.Count - 1;
		m_MinTransitionTimer = MIN_TRANSITION_DURATION;
		m_OpponentControllers[controllerIndex].StartMovement( ENEMY_MOVEMENT_DELAY );
		return Mathf.Max( m_OpponentControllers[controllerIndex].GetMovementDuration(), MIN_TRANSITION_DURATION );
	}
	
	public void SetupBossIntro()
	{
		if( IntroManager.Get() != null ) {
			IntroManager.Get().SetupIntro();
		}
	}

	/// <summary>
	/// Uses the boss-side camera orientation at the end of the player's segment. If the intro
	/// animation is already running, only its end pose and a positive base FOV are updated.
	/// Otherwise the camera, look-at and FOV jump there with zero duration.
	/// </summary>
	public void ReadyBossIntro()
	{
		UpdateControllerFormation( m_PlayerController, true, true );
		SimpleTransform waypointOrientation	= m_PlayerController.CalculateSegmentEndOrientation();
		CameraOrientation2 cameraOrientation = m_RailMovementSettings.FindCameraOrientation( m_MapID, true );
		SimpleTransform worldCameraOrientation = CalculateCameraOrientation( 
			waypointOrientation, cameraOrientation.m_CameraPositionOffset, cameraOrientation.m_CameraLookPointOffset );

		// Camera Ready movements
		if( m_BossIntroStarted ) {
			m_CameraController.SetAnimationEndOrientation( worldCameraOrientation );
			if( cameraOrientation.m_FieldOfView > Util.EPSILON ) {
				m_CameraController.SetBaseFOV( cameraOrientation.m_FieldOfView );
			}
		}
		else {
			m_CameraController.StartTransition( worldCameraOrientation, 0.0f, null );
			Vector3 lookPoint =  waypointOrientation.GetPosition() 
					+ waypointOrientation.GetRotation() * cameraOrientation.m_CameraLookPointOffset;
			m_CameraController.StartLookAt( lookPoint, 0.0f, 0.0f);
			m_CameraController.BlendFOV( cameraOrientation.m_FieldOfView, 0.0f, false, null);
		}
		BattleTextManager.ClearAllText();
	}

	public void StartBossIntro()
	{
		if( IntroManager.Get() != null ) {
			IntroManager.Get().StartIntro();
		}
	}



	private void UpdateControllerFormation( CharacterMovementController characterMovementController, bool player,
		bool boss )
	{
		Formation2 formation = m_RailMovementSettings.FindFormation( m_MapID, player, boss, 
			characterMovementController.GetMemberCount() );
		characterMovementController.SetFormation( formation );
	}

	/// <summary>
	/// On the boss wave, after MIN_TRANSITION_DURATION, the ready step fires when under 3.5s of
	/// player travel remain and the start step under 0.25s. Start is checked first, so if both
	/// become due in one frame, ReadyBossIntro sees m_BossIntroStarted and takes its update branch.
	/// </summary>
	private void Update()
	{
		if( m_CurrentWaveIndex == m_BossWaveIndex ) {

			m_MinTransitionTimer -= Time.deltaTime;
			// delay start of motion until last minion is defeated
			if( m_MinTransitionTimer <= 0.0f ) {
				if( !m_BossIntroStarted && m_PlayerController.GetMovementDurationRemaining() < BOSSINTRO_START_TIME ) {
					Singleton<AudioManager>.Instance.SetGameState( AudioManager.GameState.BATTLE, "bossfight" );
					m_BossIntroStarted = true;
					StartBossIntro();
				}
				if( !m_BossIntroReady && m_PlayerController.GetMovementDurationRemaining() < BOSSINTRO_READY_TIME ) {
					Singleton<AudioManager>.Instance.SetGameState( AudioManager.GameState.BATTLE, "bossintro" );
					m_BossIntroReady = true;
					ReadyBossIntro();
				}
			}
		}
		else {
			// For other waves after the first, an idle opponent that has not finished its rail is
			// started once the player's remaining time drops below the opponent's own travel time,
			// so both finish together.
			if( m_CurrentWaveIndex < m_OpponentRails.Count 
				 && m_CurrentWaveIndex > 0
				 && !m_OpponentControllers[m_CurrentWaveIndex].IsMoving()
				 && !m_OpponentControllers[m_CurrentWaveIndex].IsFinishedRail() 
				 && m_PlayerController.GetMovementDurationRemaining() < m_OpponentControllers[m_CurrentWaveIndex].GetMovementDuration() 
				 )
			{
				StartOpponentMovement( m_CurrentWaveIndex );
			}
		}

	}

	/// <summary>
	/// Example: with 2 controllers and controllerIndex 4, three rails are made. Returns true only
	/// if at least one rail was created.
	/// </summary>
	private bool GenerateNeededOpponentRails( int controllerIndex )
	{
		int needed = controllerIndex + 1 - m_OpponentControllers.Count;
		for (int i = 0; i < needed; ++i) {
			GenerateOpponentRail ();
		}
		return needed > 0;
	}

	/// <summary>
	/// Opponent rail n is anchored on the last waypoint of player segment n-1, clamped to the last
	/// segment. The first rail uses waypoint 0 of segment 0.
	/// </summary>
	private void GenerateOpponentRail()
	{

		int segmentIndex			= Mathf.Clamp( m_OpponentRails.Count - 1, 0, m_PlayerRail.GetSegmentCount() - 1);
		int wayPointIndex 			= m_PlayerRail.GetActiveSegment( segmentIndex ).mWaypoints.Length - 1;
		if( m_OpponentRails.Count == 0 ) {
			segmentIndex = 0;
			wayPointIndex = 0;
		}

		Waypoint lastWaypointOfPreviousRail = m_PlayerRail.GetActiveSegment( segmentIndex).mWaypoints[wayPointIndex];

	
		Rail opponentRail			= new GameObject( "OpponentRail" + m_OpponentRails.Count ).AddComponent<Rail>();
		Segment opponentSegment		= new GameObject().AddComponent<Segment>();
		Waypoint opponentWp1		= new GameObject().AddComponent<Waypoint>();
		Waypoint opponentWp2		= new GameObject().AddComponent<Waypoint>();
		// Negated anchor forward, so the two points are placed 10 and 10 + m_EnemyRailLength units
		// along the anchor's forward. With the far point listed first, the opponent travels from
		// the far end toward the anchor.
		Vector3 lastWpDirection		= Core.Util.Vector2To3( -lastWaypointOfPreviousRail.forward2D , 0.0f ).normalized;

		opponentWp1.transform.forward	= lastWpDirection;
		opponentWp1.transform.position	= lastWaypointOfPreviousRail.transform.position + lastWpDirection * -10.0f;
		opponentWp1.mForwardInfluence	= 0.0f;
		opponentWp1.mBackwardInfluence	= 0.0f;

		opponentWp2.transform.forward	= lastWpDirection;
		opponentWp2.transform.position	= opponentWp1.transform.position + lastWpDirection * -m_EnemyRailLength;
		opponentWp2.mForwardInfluence	= 0.0f;
		opponentWp2.mBackwardInfluence	= 0.0f;

		opponentSegment.mWaypoints		= new Waypoint[]{ opponentWp2, opponentWp1 };
		opponentRail.SetSegments( new Segment[]{ opponentSegment } );
		opponentRail.Organize();
		opponentRail.transform.SetParent(m_PlayerRail.transform.parent,true);
		m_OpponentRails.Add( opponentRail );
		m_OpponentControllers.Add( CharacterMovementController.SetupController( opponentRail, 
			m_RailMovementSettings.FindFormation( -1, false, false, 1 ),
			m_RailMovementSettings.m_CharacterMotionCurve ) );
	}

	/// <summary>
	/// Builds a one-segment rail whose last waypoint is `destination`, starting 10 units back along
	/// the forward of the player rail's last waypoint. It returns the index of its controller in
	/// m_OpponentControllers.
	/// </summary>
	private int GenerateDelayedEntryRail( Vector3 destination )
	{
		int segmentIndex			= m_PlayerRail.GetSegmentCount();
		int wayPointIndex 			= m_PlayerRail.GetActiveSegment( segmentIndex-1 ).mWaypoints.Length - 1;
		Waypoint lastWaypointOfPreviousRail = m_PlayerRail.GetActiveSegment( segmentIndex-1).mWaypoints[wayPointIndex];

	
		Rail newRail			= new GameObject( "PlayerRail" + m_PlayerRail.GetSegmentCount() ).AddComponent<Rail>();
		Segment newSegment		= new GameObject().AddComponent<Segment>();
		Waypoint newWp1		= new GameObject().AddComponent<Waypoint>();
		Waypoint newWp2		= new GameObject().AddComponent<Waypoint>();

		Vector3 rotationDirection		= Core.Util.Vector2To3( lastWaypointOfPreviousRail.forward2D , 0.0f ).normalized;
		newWp1.transform.forward		= rotationDirection;
		newWp1.transform.position		= destination;
		newWp1.mForwardInfluence		= 0.0f;
		newWp1.mBackwardInfluence		= 0.0f;	

		newWp2.transform.forward		= rotationDirection;
		newWp2.transform.position		= newWp1.transform.position + rotationDirection * -10.0f;
		newWp2.mForwardInfluence		= 0.0f;
		newWp2.mBackwardInfluence		= 0.0f;

		newSegment.mWaypoints			= new Waypoint[]{ newWp2, newWp1 };
		newRail.SetSegments( new Segment[]{ newSegment } );
		newRail.Organize();
		newRail.transform.SetParent(m_PlayerRail.transform.parent,true);

		// Single placement at an identity local transform, so the one member rides the rail point
		// itself.
		Formation2 formation			= new Formation2();
		formation.SetPlacementCount( 1 );
		formation.SetPlacement( 0, new LocalTransform() );
		m_OpponentControllers.Add( CharacterMovementController.SetupController( newRail, formation,
			m_RailMovementSettings.m_CharacterMotionCurve ) );
		// generate character movement
		return m_OpponentControllers.Count - 1;
	}

	/// <summary>
	/// Destroys the rail's old waypoint objects and re-anchors the rail on the last waypoint of the
	/// player rail's final segment, which on a boss rail is the boss segment. It uses the same
	/// offsets as GenerateOpponentRail, then rebuilds the rail.
	/// </summary>
	private void ReGenerateOpponentBossRail( int waveIndex )
	{
		Segment segment				= m_PlayerRail.GetActiveSegment( m_PlayerRail.GetSegmentCount() - 1 );
		Waypoint lastWaypoint 		= segment.mWaypoints[segment.mWaypoints.Length - 1];

	
		Rail opponentRail			= m_OpponentRails[waveIndex];
		Segment opponentSegment		= opponentRail.GetActiveSegment(0);
		// get rid of the old waypoints
		for(int wpi = 0; wpi < opponentSegment.mWaypoints.Length; ++wpi) {
			UnityEngine.MonoBehaviour.Destroy( opponentSegment.mWaypoints[wpi].gameObject );
		}
		Waypoint opponentWp1		= new GameObject().AddComponent<Waypoint>();
		Waypoint opponentWp2		= new GameObject().AddComponent<Waypoint>();
		Vector3 lastWpRotation 		= Core.Util.Vector2To3( -lastWaypoint.forward2D, 0.0f ).normalized;

		opponentWp1.transform.forward	= lastWpRotation;
		opponentWp1.transform.position	= lastWaypoint.transform.position + lastWpRotation * -10.0f;
		opponentWp1.mForwardInfluence	= 0.0f;
		opponentWp1.mBackwardInfluence	= 0.0f;

		opponentWp2.transform.forward	= lastWpRotation;
		opponentWp2.transform.position	= opponentWp1.transform.position + lastWpRotation * -m_EnemyRailLength;
		opponentWp2.mForwardInfluence	= 0.0f;
		opponentWp2.mBackwardInfluence	= 0.0f;

		opponentSegment.mWaypoints		= new Waypoint[]{ opponentWp2, opponentWp1 };
		opponentRail.Organize();
		opponentRail.BuildRail();

	}

	/// <summary>
	/// Without a player rail, a retry popup is shown and the method returns before creating the
	/// controller. The popup's callback flees the battle or flags it as canceled.
	/// </summary>
	private void Awake()
	{
		if( m_PlayerRail == null ) {
			PopupManager.Instance().NewOkayPopup(
				I2.Loc.ScriptLocalization.TXT_SCRIPTS_Connection_ErrorStartingBattle,
				I2.Loc.ScriptLocalization.TXT_SCRIPTS_Connection_PleaseRetryBattleLater, 
				()=>{
					if (menu_BattleOptions.Get() != null)
						menu_BattleOptions.Get().FleeNoQuestionsAsked();
					else
						BattleInitData.battleCanceled = true;
				}
			);
			return;
		}
		LoadSettings();

		// Cleared so the rail only becomes a boss rail when AddOpponentBoss runs.
		m_PlayerRail.mBossRail = false;


		Segment[] segments			= m_PlayerRail.GetSegments();
		m_PlayerController			= CharacterMovementController.SetupController( m_PlayerRail, 
			m_RailMovementSettings.FindFormation( -1, true, false, 1 ),
			m_RailMovementSettings.m_CharacterMotionCurve );
	}	

	/// <summary>
	/// Both offsets are in the waypoint's local frame, and the camera looks from the position
	/// offset toward the look-point offset. Example: waypoint at the origin facing +z, position
	/// offset (0,2,-5) and look offset (0,1,0) put the camera at (0,2,-5) aimed at (0,1,0).
	/// </summary>
	private SimpleTransform CalculateCameraOrientation( SimpleTransform waypointOrientation, Vector3 cameraPositionOffset
		, Vector3 cameraLookPointOffset )
	{
		Vector3 lookAtPoint				= waypointOrientation.GetPosition() 
			+ waypointOrientation.GetRotation() * cameraLookPointOffset;
		Vector3 originalCameraPosition	= waypointOrientation.GetPosition() 
			+ waypointOrientation.GetRotation() * cameraPositionOffset;
		
		Vector3 forward					= (lookAtPoint - originalCameraPosition).normalized;
		SimpleTransform worldCameraOrientation 
			= new SimpleTransform( originalCameraPosition, Quaternion.LookRotation( forward ) );

		return worldCameraOrientation;
	}

	/// <summary>
	/// Runs as a coroutine so it can wait for a main camera. m_CameraController is assigned only
	/// here, after that wait.
	/// </summary>
	private IEnumerator Start()
	{
		SimpleTransform firstWaypointOrientation	= m_PlayerController.CalculateSegmentStartOrientation();
		CameraOrientation2 cameraOrientation = m_RailMovementSettings.FindCameraOrientation( m_MapID, false );
		SimpleTransform startWorldCameraOrientation = CalculateCameraOrientation( 
			firstWaypointOrientation
			, cameraOrientation.m_CameraPositionOffset
			, cameraOrientation.m_CameraLookPointOffset );

		while( Camera.main == null ) {
			yield return null;
		}

		Camera.main.transform.position				= startWorldCameraOrientation.GetPosition();
		Camera.main.transform.rotation				= startWorldCameraOrientation.GetRotation();
		
		m_CameraController		= CameraMovementController.Instance();
		m_CameraController.BlendFOV( cameraOrientation.m_FieldOfView, 0.0f, false, null);
	}
}
