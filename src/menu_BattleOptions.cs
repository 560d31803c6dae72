using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Core;
using I2.Loc;

/// <summary>
/// This class handles just the battle menu button logic.
/// </summary>
public class menu_BattleOptions : MonoBehaviour 
{
	/// <summary>
	/// When this property exists it replaces the x1 speed only; x2 and x4 always come from
	/// GAME_SPEEDS.
	/// </summary>
	private static readonly string DEFAULT_GAME_SPEED_PROPERTY_ID = "default game speed";  // If exists this will be the game speed index.

	private static readonly string CUT_SCENES_KEY = "BattleOptions_CutScenes";		// Used to detect if scenes are on (true) or off (false).
	private static readonly string GAME_SPEED_KEY = "BattleOptions_GameSpeed";		// Used to detect the in-battle game speed which is different from the village game speed.

	public static readonly string GAME_MUSICVOLUME_KEY = "GameOptions_MusicVolume";
	public static readonly string GAME_SFXVOLUME_KEY = "GameOptions_SFXVolume";

	public static readonly string GAME_AUTOBATTLE_KEY = "BattleOptions_AutoBattle";

	/// <summary>
	/// Indexed by m_GameSpeedIndex, which is what gets saved, so reordering changes the meaning of
	/// stored values.
	/// </summary>
	private static readonly float[] GAME_SPEEDS = new float[]{ 1f, 2f, 4f };

	public GameObject[] m_DevObjects;			// These objects are only for dev menus. They are all deactivated on start.
	public UITintable m_Tintable;

	public BattleUIManager m_BattleUIManager;					// Main BattleUI panel manager. Some options will affect the UI on core battle screen.

	public Canvas m_StatusBarCanvas;

	public GameObject m_DevMenuPanel; 							// This panel is destroyed on start.
    
	public Button m_OpenMenuButton;								// The battle options button
	public Image m_OpenMenuButtonIcon;							// The battle options button's icon.
	public SpriteSwapper m_OpenMenuIcon;                                               
	public Button m_CloseMenuButton;                            // The [x] button within the open menu.

	public Button m_InfoButton;                                 // The info popup button
	public Button m_QuitButton;                                 // The flee button.

	public Button m_AutoBattleButton;                           // Auto battle toggle
	public Image m_AutoBattleIcon;								            // Auto-Battle icon

	public Button m_GameSpeedButton;                            // Clicking this button will cycle through the game speeds.
	public Text m_GameSpeedText;								              // Speed x1, x2, x4.

	public Button m_MusicButton;                                // Cycles through music volume levels.
	public Text m_MusicButtonTitle;								            // Doesn't really need to be a title, but it's easier to change colors this way.
	public Image m_MusicMenuIcon;								              // The music menu speaker icon.

	public Button m_SFXButton;                                  // Cycles through sound fx volume levels.
	public Text m_SFXButtonTitle;								              // See music title comment above.
	public Image m_SFXMenuIcon;                                 // The SFX menu speaker icon.

	public CanvasGroup m_Overlay;								              // Transparent overlay.

	public Color m_ActiveMenuButtonColor;						          // The color highlight for when the value the button represents is 1+ (like the music volume if > 0 has a Color Value).

	public GameObject[] m_HiddenButtons;						          // Hide flee, info, and other buttons.

	public StatusEffectsHelpPopup statusEffectsHelpPopup;

	public static bool s_FullDamageBreakdownOn = false;

	private static menu_BattleOptions s_Singleton = null;

	private bool m_AutoBattleOn;								                // Is auto-battle on.
	private int m_GameSpeedIndex;								                // GAME_SPEEDS index.
	private bool m_IsMenuOpen;									                // Is the menu open or closed.
    public Button m_DEVCloseDebugOptionsButton;                 // Closes the debug options panel.
    public Button m_DEVFleeButton;								                // Flee button from within the debug options panel.
	  public Toggle m_DEVTestModeToggle;                          // Test Mode for artist graphics.
    public Toggle m_DEVFullDamageBreakdownToggle;               // Whether to show the full damage breakdown.
    public Toggle m_DEVCutSceneToggle;							            // Turn On/Off Cut Scenes.
	private bool m_CutScenesOn = true;

	private DebugFPSCounter m_FPSCounter;

	/// <summary>
	/// Gets the menu battle options.
	/// </summary>
	/// <returns>The menu battle options.</returns>
	public static menu_BattleOptions Get() 
    {
		return s_Singleton;
	}

	/// <summary>
	/// With no menu instance, auto-battle reads as off and cut scenes read as on.
	/// </summary>
	public static bool IsAutoBattleOn() 
    {
		if ( s_Singleton == null ) 
        {
			return false;
		}
		return s_Singleton.m_AutoBattleOn;
	}

	public static bool AreCutScenesOn() 
    {
		if ( s_Singleton == null ) 
        {
			return true;
		}
		return s_Singleton.m_CutScenesOn;
	}

    /// <summary>
    /// Sets the graphics test mode (1 to 4).
    /// </summary>
    /// <param name="mode">Mode.</param>
    public void SetGraphicsTestMode( int mode )
    {
		if ( mode < 1 || mode > 4 ) {
			return;
		}
    }

	/// <summary>
	/// Toggles the cut scenes.
	/// </summary>
	/// <param name="on">If set to <c>true</c> on.</param>
	public void ToggleCutScenes( bool on ) 
    {
		m_CutScenesOn = on;
		PlayerPrefs.SetInt(menu_BattleOptions.CUT_SCENES_KEY, m_CutScenesOn ? 1 : 0 );
    }

	/// <summary>
	/// Toggles the auto battle.
	/// </summary>
	/// <param name="on">If set to <c>true</c> on.</param>
	public static void ToggleAutoBattle( bool on ) 
    {
		// Keeps the screen awake during unattended auto-battle; OnDisable restores the system
		// setting.
		Screen.sleepTimeout = on ? SleepTimeout.NeverSleep : SleepTimeout.SystemSetting;

		// Auto-battle is only remembered outside PvP, so a PvP match never overwrites the saved
		// preference.
		if ( BattleInitData.pvpID <= 0 ) {
			PlayerPrefs.SetInt(menu_BattleOptions.GAME_AUTOBATTLE_KEY, on ? 1 : 0 );
		}

		if ( s_Singleton != null ) 
        {
			s_Singleton.m_AutoBattleOn = on;
			s_Singleton.m_AutoBattleIcon.color = on ? Color.cyan : Color.white; 
		}

		// Only switching on notifies the battle; switching off just clears the flag.
		if ( on && BattleManager.Instance() != null ) 
        {
			BattleManager.Instance().AutoBattleActivated();
		}
	}
		
	/// <summary>
	/// Changes the game speed.
	/// </summary>
	/// <param name="index">Index.</param>
	public void ChangeGameSpeed( int index ) 
    {
		// The intro battle always runs at x1 and ignores the requested index, leaving the label
		// and saved speed untouched.
		if ( IntroTutorialManager.isIntroBattle ) 
        {
			TimeScaleManager.SetBaseTimeScale( 1f );
		} 
        else 
        {
			if ( index < 0 || index >= GAME_SPEEDS.Length ) 
            {
				return;
			}

			m_GameSpeedIndex = index;
			if ( m_GameSpeedIndex == 0 && GSProperties.IDExists( DEFAULT_GAME_SPEED_PROPERTY_ID ) ) 
            {
				TimeScaleManager.SetBaseTimeScale( GSProperties.ByIdAsFloat( DEFAULT_GAME_SPEED_PROPERTY_ID ) );
			} 
            else 
            {
				TimeScaleManager.SetBaseTimeScale( GAME_SPEEDS[ m_GameSpeedIndex ] );
			}

			PlayerPrefs.SetInt(menu_BattleOptions.GAME_SPEED_KEY, m_GameSpeedIndex );
			// Label shows the table value even when index 0 uses the property speed, so x1 may not
			// be the real rate.
			m_GameSpeedText.text = "x" + GAME_SPEEDS[ index ].ToString();
			m_GameSpeedText.color = m_GameSpeedIndex > 0 ? Color.cyan : Color.white;
		}
	}

	/// <summary>
	/// Gets the game speed that was last saved, so please don't use this haphazardly.
	/// </summary>
	/// <returns>The game speed.</returns>
	public int GetGameSpeed() 
    {
		// Returns the saved index into GAME_SPEEDS, not a multiplier; 0 when nothing was saved.
		return PlayerPrefs.GetInt( menu_BattleOptions.GAME_SPEED_KEY );
	}

	/// <summary>
	/// Changes the music volume.
	/// </summary>
	/// <param name="index">Index.</param>
	public void ChangeMusicVolume( int index ) 
    {
		if ( index < 0 || index >= AudioManager.VOLUMES.Length ) 
        {
			return;
		}

		AudioManager.Instance.PlayButtonSound( AudioManager.ButtonType.TOGGLE );
		AudioManager.Instance.SetMusicVolume( index );
		
		m_MusicButtonTitle.text = AudioManager.Instance.CurrentMusicLevel();

		// Reads back the stored level after SetMusicVolume, so the highlight follows whatever
		// AudioManager persisted under this key.
		int currentVolumeIndex = PlayerPrefs.GetInt(GAME_MUSICVOLUME_KEY);
		m_MusicButtonTitle.color = currentVolumeIndex > 0 ? m_ActiveMenuButtonColor : Color.white;
		m_MusicMenuIcon.color = currentVolumeIndex > 0 ? m_ActiveMenuButtonColor : Color.white;
	}

	/// <summary>
	/// Changes the SFX volume.
	/// </summary>
	/// <param name="index">Index.</param>
	public void ChangeSFXVolume( int index ) 
    {
		if ( index < 0 || index >= AudioManager.VOLUMES.Length ) 
        {
			return;
		}
		
		AudioManager.Instance.PlayButtonSound( AudioManager.ButtonType.TOGGLE );
		AudioManager.Instance.SetSFXVolume( index );

		m_SFXButtonTitle.text = AudioManager.Instance.CurrentSFXLevel();

		int currentVolumeIndex = PlayerPrefs.GetInt(GAME_SFXVOLUME_KEY);
		m_SFXMenuIcon.color = currentVolumeIndex > 0 ? m_ActiveMenuButtonColor : Color.white;
		m_SFXButtonTitle.color = currentVolumeIndex> 0 ? m_ActiveMenuButtonColor : Color.white;
	}

	/// <summary>
	/// Shows the info panel.
	/// </summary>
	public void ShowInfo() 
    {
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
		statusEffectsHelpPopup.Show();
	}

	/// <summary>
	/// Flee this battle.
	/// </summary>
	public void Flee() 
    {
		AudioManager.Instance.PlayButtonSound( AudioManager.ButtonType.GENERIC );
		
		PopupManager.Instance().NewConfirmationPopup( 
			ScriptLocalization.TXT_SCRIPTS_Flee_QuitBattle,
			ScriptLocalization.TXT_SCRIPTS_Flee_Confirm,
			ScriptLocalization.TXT_SCRIPTS_Generic_Quit,
			ScriptLocalization.TXT_UI_Generic_Cancel,
            () => {
				Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
				Singleton<AudioManager>.Instance.SetGameState(AudioManager.GameState.BATTLE_FLEE);

				// flee
				FleeNoQuestionsAsked();
			}, 
			() => {
				Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
				OpenMenu();
			}, 
			ColorConstants.buttonBlue, 
			ColorConstants.buttonBlue);
	}

	/// <summary>
	/// Skips the confirmation popup; the saved battle-start key is dropped before leaving.
	/// </summary>
	public void FleeNoQuestionsAsked( ) {
		if (PlayerPrefs.HasKey ("BattleStartAuthenticationSaved")) {
			PlayerPrefs.DeleteKey ("BattleStartAuthenticationSaved");
		}
		m_BattleUIManager.Flee ();
	}

	//===========================================================
	// Mono Messages
	//-----------------------------------------------------------

	/// <summary>
	/// Awake this instance.
	/// </summary>
	void Awake() 
    {
		// The last instance awakened becomes the static one used by the static accessors.
		s_Singleton = this;
	}

	/// <summary>
	/// Start this instance.
	/// </summary>
	void Start() 
    {
		// Disable all dev objects.
		if ( m_DevObjects != null ) 
		{
			foreach ( GameObject o in m_DevObjects ) 
			{
				o.SetActive( false );
			}
		}

		if ( m_DevMenuPanel != null ) 
        {
			// The dev panel is destroyed here, so the dev listener block further down in Start
			// never runs.
			Destroy( m_DevMenuPanel );
			m_DevMenuPanel = null;
		}

		// Main open battle options menu button.
		m_OpenMenuButton.onClick.AddListener(delegate() {
			OnMenuButtonTapped();
		});

		m_CloseMenuButton.onClick.AddListener(delegate() {
			CloseMenu();
		});

		m_InfoButton.onClick.AddListener(delegate() {
			return;
		});

		// Flee button
		m_QuitButton.onClick.AddListener( delegate() { 
			Flee();
		} );

		// Auto Battle toggle
		m_AutoBattleButton.onClick.AddListener( delegate() {
			// Listeners run in order added, so the toggle happens before its button sound.
			ToggleAutoBattle(!m_AutoBattleOn);
		} );

		// SFX for auto battle, since we can't use a UIButton
		m_AutoBattleButton.onClick.AddListener( delegate() {
			AudioManager.Instance.PlayButtonSound( AudioManager.ButtonType.TOGGLE );
		} );

		// Switch game speed
		m_GameSpeedButton.onClick.AddListener( delegate() {
			AudioManager.Instance.PlayButtonSound( AudioManager.ButtonType.TOGGLE );
			// Cycles 0, 1, 2, 0 through GAME_SPEEDS; e.g. index 2 gives (2 + 1) % 3 = 0.
			ChangeGameSpeed( ( m_GameSpeedIndex + 1 ) % GAME_SPEEDS.Length );
		} ); 

		// Switch music volume
		m_MusicButton.onClick.AddListener( delegate() { 
			// Next level wraps to 0 after the last entry of AudioManager.VOLUMES, which mutes when
			// level 0 is silent.
			ChangeMusicVolume((PlayerPrefs.GetInt(AudioManager.GAME_MUSICVOLUME_KEY) + 1) % AudioManager.VOLUMES.Length);
		} );

		// Switch SFX volume
		m_SFXButton.onClick.AddListener( delegate() {
			ChangeSFXVolume((PlayerPrefs.GetInt(AudioManager.GAME_SFXVOLUME_KEY) + 1) % AudioManager.VOLUMES.Length);
		} );

		// Set default music/sfx volume text.
		m_SFXButtonTitle.text = Singleton<AudioManager>.Instance.CurrentSFXLevel();
		m_MusicButtonTitle.text = Singleton<AudioManager>.Instance.CurrentMusicLevel();

		// SFX for new info menu.
		m_InfoButton.onClick.AddListener( delegate () {
			ShowInfo();
		} );

		if ( m_DevMenuPanel != null ) 
        {
			// Dev Menu Close Button
			m_DEVCloseDebugOptionsButton.onClick.AddListener( delegate() {
				CloseDebugOptions();
			} );

			// Flee in the debug panel.
			m_DEVFleeButton.onClick.AddListener( delegate() { 
				Flee();
			} );

			// Cut scenes toggle in dev menu
			m_DEVCutSceneToggle.onValueChanged.AddListener(delegate(bool on) {
				ToggleCutScenes(on);
			});

			m_DEVCutSceneToggle.isOn = PlayerPrefs.GetInt(menu_BattleOptions.CUT_SCENES_KEY, 1) == 1;
			m_DEVFullDamageBreakdownToggle.isOn = menu_BattleOptions.s_FullDamageBreakdownOn;

			// Full Damage Breakdown toggle in dev menu
			m_DEVFullDamageBreakdownToggle.onValueChanged.AddListener(delegate(bool x) {
				menu_BattleOptions.s_FullDamageBreakdownOn = x;
			});
		}

		// Load stored game speed.
		m_GameSpeedIndex = PlayerPrefs.GetInt(menu_BattleOptions.GAME_SPEED_KEY, 0);
		// PvP always starts with auto-battle off regardless of the saved preference.
		ToggleAutoBattle(PlayerPrefs.GetInt(menu_BattleOptions.GAME_AUTOBATTLE_KEY, 0) == 1 && !(BattleInitData.pvpID > 0));

		// Set default references if they were not loaded in the inspector.
		if (m_BattleUIManager == null)
		{
			m_BattleUIManager = GameObject.FindObjectOfType<BattleUIManager>().GetComponent<BattleUIManager> ();
		}

		// Close interface.
		m_Overlay.gameObject.SetActive( false );
		statusEffectsHelpPopup.gameObject.SetActive( false );

		foreach ( GameObject go in m_HiddenButtons ) 
		{
			go.SetActive( false );
		}
	}

	/// <summary>
	/// Battle may initialize to start on a specific game speed.
	/// However, this is called after battle's init, when the UI controller is activated.
	/// </summary>
	public void InitGameSpeed() 
    {
		ChangeGameSpeed( m_GameSpeedIndex );
	}

	/// <summary>
	/// The menu tapped button.
	/// </summary>
	public void OnMenuButtonTapped() 
    {
		AudioManager.Instance.PlayButtonSound( AudioManager.ButtonType.TOGGLE );

		// Refreshes highlights each tap because volumes may have changed elsewhere since the last
		// open.
		int currentSFXVolumeLevel = PlayerPrefs.GetInt(GAME_SFXVOLUME_KEY);
		int currentMusicVolumeLevel = PlayerPrefs.GetInt(GAME_MUSICVOLUME_KEY);

		m_SFXMenuIcon.color = currentSFXVolumeLevel > 0 ? m_ActiveMenuButtonColor : Color.white;
		m_MusicMenuIcon.color = currentMusicVolumeLevel > 0 ? m_ActiveMenuButtonColor : Color.white;

		m_SFXButtonTitle.color = currentSFXVolumeLevel > 0 ? m_ActiveMenuButtonColor : Color.white;
		m_MusicButtonTitle.color = currentMusicVolumeLevel > 0 ? m_ActiveMenuButtonColor : Color.white;

		if ( m_IsMenuOpen ) 
        {
			EnableProperites(false);
			BattleUIManager.Instance().EnableBlackBackground(false);
			CloseMenu();
		} 
        else 
        {
			EnableProperites(true);
			BattleUIManager.Instance().EnableBlackBackground(true);
			OpenMenu();
		}
	}

	/// <summary>
	/// Shows or hides the property image on every player and opponent character.
	/// </summary>
	private static void EnableProperites(bool b)
    {
		foreach (DMCharacterUIHandler character in BattleUIManager.Instance().playerCharacterUIHandlers)
        {
			character.propertyImage.gameObject.SetActive( b );
		}

		foreach (DMCharacterUIHandler character in BattleUIManager.Instance().opponentCharacterUIHandlers)
        {
			character.propertyImage.gameObject.SetActive( b );
		}
	}

	/// <summary>
	/// Undoes global state the open menu or auto-battle set, so disabling while open does not leave
	/// input blocked or the screen awake.
	/// </summary>
	void OnDisable() 
    {
		Screen.sleepTimeout = SleepTimeout.SystemSetting;
		TargetSelectionManager.s_AcceptInput = true;
		DMStatusBar.s_FilterStatusEffects = true;
	}

	public void OpenMenu() 
    {
		// Blocks target selection and pauses time and effects while the menu is up; CloseMenu
		// reverses each of these.
		TargetSelectionManager.s_AcceptInput = false;
		DMStatusBar.s_FilterStatusEffects = false;
		m_StatusBarCanvas.overrideSorting = true;
		Core.TimeScaleManager.Get().Pause();
		Singleton<AudioManager>.Instance.PauseSFX();
		DialogueManager.Get().Hide();
		m_IsMenuOpen = true;
		if (m_DevMenuPanel != null) 
			m_DevMenuPanel.SetActive( true );
		m_Overlay.gameObject.SetActive( true );
		m_OpenMenuButtonIcon.GetComponentInChildren<Image> ().color = m_ActiveMenuButtonColor;
		m_OpenMenuIcon.SetSprite ("Ico_Pause", false);

		foreach ( GameObject go in m_HiddenButtons ) 
		{
			go.SetActive( true );
		}

		// hide skills list
		m_BattleUIManager.skillSelectionPanel.SetAlpha(0.0f);

		// Stops the invisible skills tray from catching taps while the menu covers it.
		m_BattleUIManager.skillSelectionPanel.GetComponent<CanvasGroup>().blocksRaycasts = false;
		m_BattleUIManager.skillActivationPanel.GetComponent<CanvasGroup>().alpha = 0.0f;

		m_BattleUIManager.hideBottomBar ();
	}

	/// <summary>
	/// Closes the menu.
	/// </summary>
	public void CloseMenu() 
    {
		TargetSelectionManager.s_AcceptInput = true;
		DMStatusBar.s_FilterStatusEffects = true;
		m_StatusBarCanvas.overrideSorting = false;
		m_IsMenuOpen = false;
        
		if ( m_DevMenuPanel != null ) 
        {
			m_DevMenuPanel.SetActive( false );
		}
        
		m_Overlay.gameObject.SetActive( false );
		m_OpenMenuButtonIcon.GetComponentInChildren<Image> ().color = Color.white;
		m_OpenMenuIcon.SetSprite ("Ico_Gear", false);
		// Clearing the background and property images here too means closing via the [x] button
		// matches closing via the menu button.
		BattleUIManager.Instance().EnableBlackBackground(false);
		EnableProperites(false);

		foreach ( GameObject go in m_HiddenButtons ) 
		{
			go.SetActive( false );
		}

		// restore skills tray
		m_BattleUIManager.skillSelectionPanel.SetAlpha(1.0f);

		m_BattleUIManager.skillSelectionPanel.GetComponent<CanvasGroup>().blocksRaycasts = true;
		m_BattleUIManager.skillActivationPanel.GetComponent<CanvasGroup>().alpha = 1.0f;

		m_BattleUIManager.showBottomBar ();

		// Time and effects resume last, after the battle UI is fully restored.
		Core.TimeScaleManager.Get().UnPause();
		Singleton<AudioManager>.Instance.UnPauseSFX();
		DialogueManager.Get().UnHide();
	}

	public void CloseDebugOptions() 
    {
		if (m_DevMenuPanel != null) 
        {
			m_DevMenuPanel.SetActive (false);
		}
	}

	void OnDestroy() 
    {
		s_Singleton = null;
	}
}
