/*
 * Drives the battle screen's UI, exposed through a single static instance. OnEnable subscribes to
 * battle-over, turn-order, draft-dungeon week and skill-selection events, and OnDisable removes
 * them. At battle end, BattleOver picks one path by mode: intro tutorial, draft dungeon,
 * tournament, PvP, then PvE. Each path sends its own server message, fills BattleOverData, starts
 * the matching reward or defeat screen and raises onBattleComplete. During turns it picks default
 * skill targets, previews skills on the overhead panels, and moves those panels so they neither
 * overlap nor pass the top of the screen. It also animates short combat error messages.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Core;
using ServerObjects;
using DB;
using I2.Loc;

/// <summary>
/// Awake registers the instance and hides the skill panel, bottom bar and boss panel. OnEnable then
/// subscribes to events, and Start fills the PvP opponent header, so Instance() already works by
/// the time other components run their Start.
/// </summary>
public class BattleUIManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy and ClearInstance, so Instance() returns null before
    /// Awake and after destruction.
    /// </summary>
    private static BattleUIManager s_Singleton;

    public RewardSequencePVE rewardSequencePVE;
    public DefeatSequence defeatSequence;
    public RewardSequencePVP2 rewardSequencePVP;
    public menu_DraftDungeonPostBattle draftDungeonPostBattle;
    public menu_DraftDungeonPostRun draftDungeonPostRun;
    public UITintable combatUITint;
    public RectTransform battleLostPanel;

    public Button battleLostPanelButton;

    /// <summary>
    /// Indexed by BattleCharacter.teamIndex in FindCharacterUIHandler. An index past the end logs
    /// an error and falls back to element 0.
    /// </summary>
    public DMCharacterUIHandler[] playerCharacterUIHandlers;

    public DMCharacterUIHandler[] opponentCharacterUIHandlers;

    /// <summary>
    /// Used for any character whose character.isBoss is set, on either team. Awake hides it, and
    /// UpdateOverheadPanels shows it once a boss appears in the turn data.
    /// </summary>
    public DMCharacterUIHandler bossCharacterUIHandler;

    public SkillSelectionPanelBehaviour skillSelectionPanel;
    public BattleManager bm;

    public Text progressText;
    public WaveIndicatorPanelBehaviour waveIndicatorPanel;
    public WaveIndicatorPanelBehaviour eventBannerPanel;
    public SkillActivationPanelBehaviour skillActivationPanel;
    public menu_BattleOptions battleOptionsMenu;
    public menu_DraftDungeonBattleSelect draftDungeonMenu;

    /// <summary>
    /// The menu is deactivated only in the fade's completion callback, so it stays visible while
    /// the tint fades out.
    /// </summary>
    public void FadeOutBattleOptions()
    {
        battleOptionsMenu.m_Tintable.StartFadeOut(FADE_DURATION,
            () =>
            {
                battleOptionsMenu.gameObject.SetActive(false);
            });
    }

    public void FadeInBattleOptions()
    {
        // Activated before the fade starts, so the menu is on screen while its tint fades in.
        battleOptionsMenu.gameObject.SetActive(true);
        battleOptionsMenu.m_Tintable.StartFadeIn(FADE_DURATION);
    }

    /// <summary>
    /// SetTarget records this when the selected skill is not an ally skill. skillSelected reuses it
    /// as the default target while it is still among the possible targets.
    /// </summary>
    public BattleCharacter lastEnemyTarget;
    public Text combatInfoError;

    public TeamPanel bottomPanel;
    public GameObject tapoutsideDetector;

    public GameObject PvpEnemyInfo;
    public Text PvpEnemyLevel;
    [SerializeField] private SpriteSwapper m_PvpEnemyAvatar;
    public Text PvpEnemyName;
    public Text PvpEnemyTrophies;
    public SpriteSwapper PvpEnemyTrophyIcon;

    public GameObject defeatCanvas;
    /// <summary>
    /// Written by ShowWaveIndicator. The server battle-over messages send BattleManager.currentWave
    /// instead, not this field.
    /// </summary>
    public int currentWave = 0;

	/// <summary>
	/// battleZoneID defaults to 0. Only the PvE path in BattleOverCoroutine passes a real zone,
	/// BattleInitData.zoneID.
	/// </summary>
	public delegate void battleComplete(bool playerWin, DB.QuestDB.BattleType battleType, List<BattleCharacter> usedHeroes, List<BattleCharacter> defeatedEnemies, int battleZoneID = 0);

	/// <summary>
	/// Static, so subscribers outlive a single battle screen. OnDestroy sets it to null, which
	/// drops every subscriber. The PvE, PvP and tournament paths raise it only once the server
	/// responds. The draft path raises it at once.
	/// </summary>
	public static event battleComplete onBattleComplete;

    /// <summary>
    /// Set to true only at the end of a successful BattleOverCoroutine. Nothing in this class sets
    /// it back to false.
    /// </summary>
    public bool BattleOverResponseReceived { get; private set; }

    public Tooltip mapRulePanel;

    /// <summary>
    /// Starts below zero, so the first Update in a draft dungeon fills the progress text at once.
    /// After that it is reset to one second.
    /// </summary>
    float m_DDTextUpdateTimer = -1.0f;

    public static BattleUIManager Instance()
    {
        return s_Singleton;
    }

    public static void ClearInstance()
    {
        s_Singleton = null;
    }

    void OnEnable()
    {
        // Each subscription made here is removed again in OnDisable.
        BattleManager.onBattleOver += BattleOver;
        
        QuestManager.Instance.WatchBattle();
        CharTurnManager.onCharTurnUpdate += charTurnUpdate;
        Singleton<DraftDungeonManager>.Instance.AddWeekStateChangedAction(DraftDungeonWeekEnded);

        skillSelectionPanel.onSkillSelected += skillSelected;
    }

    /// <summary>
    /// Fade time in seconds, shared by the battle options menu and the combat UI fade at battle
    /// end.
    /// </summary>
    public static readonly float FADE_DURATION = 0.25f;
    /// <summary>
    /// Handle to the running error animation, kept so a newer message can stop it before starting
    /// its own.
    /// </summary>
    Coroutine combatInfoErrorAnimationCoroutine;

    public Image pauseBackground;

    /// <summary>
    /// A coroutine for callers to yield on. It opens the map's rule tooltip and polls once per
    /// frame until the panel reports closed, then waits one more frame before returning.
    /// </summary>
    public IEnumerator DisplayMapRule( MapDB.MapItem map )
    {
        mapRulePanel.OpenTooltip(map.ruleTooltipID);

        // wait until it is closed
        while( mapRulePanel.IsOpen() )
        {
            yield return null;
        }

        yield return null;
    }
	
	/// <summary>
	/// Registered with DraftDungeonManager in OnEnable, and does nothing outside draft dungeon
	/// battles. Once the dungeon is locked, it hides the battle-select and post-battle menus. If
	/// the battle is already over, it shows the post-run summary. Otherwise it ends the running
	/// battle through EndBattle(false).
	/// </summary>
	void DraftDungeonWeekEnded()
	{
		if ( !BattleInitData.draftDungeon )
			return;

		if ( Singleton<DraftDungeonManager>.Instance.IsLocked() )
		{
			draftDungeonMenu.gameObject.SetActive( false );
			draftDungeonPostBattle.gameObject.SetActive( false );

			if ( BattleManager.IsBattleOver() )
			{
				draftDungeonPostRun.Initialize();
			}
			else
			{
				BattleManager.Instance().EndBattle(false);
			}
		}
	}
	
	/// <summary>
	/// The DraftDungeonManager instance is checked for null before the action is removed. OnEnable
	/// makes no such check.
	/// </summary>
	void OnDisable()
    {
		BattleManager.onBattleOver -= BattleOver;
        CharTurnManager.onCharTurnUpdate -= charTurnUpdate;
		if ( Singleton<DraftDungeonManager>.Instance != null)
			Singleton<DraftDungeonManager>.Instance.RemoveWeekStateChangedAction( DraftDungeonWeekEnded );

        skillSelectionPanel.onSkillSelected -= skillSelected;

    }

    void Awake()
    {
        // Set before any Start runs, so other components' Start methods can already use
        // Instance().
        s_Singleton = this;

        skillSelectionPanel.hide();
        hideBottomBar();
        bossCharacterUIHandler.gameObject.SetActive(false);
    }

    void OnDestroy()
    {
        // OnDestroy drops the reward sequence references, every onBattleComplete subscriber and
        // the static instance.
        rewardSequencePVE = null;
        rewardSequencePVP = null;
        onBattleComplete = null;
        s_Singleton = null;
    }

    // Use this for initialization
    void Start()
    {
        // The loss panel and both reward sequences start hidden, and the battle-over paths show
        // them later.
        battleLostPanel.gameObject.SetActive(false);
        rewardSequencePVE.gameObject.SetActive(false);
        rewardSequencePVP.gameObject.SetActive(false);

        // The PvP header is filled only when the scene has PvpEnemyInfo and BattleInitData.pvpID
        // is non-zero. In every other case it stays hidden.
        if (PvpEnemyInfo != null)
        {
            if (BattleInitData.pvpID != 0)
            {
                PvpEnemyInfo.SetActive(true);
                PvpEnemyLevel.text = BattleInitData.pvpOpponentData.level.ToString();

                if (m_PvpEnemyAvatar != null)
                {
                    // If the opponent's user ID equals the current user's, the player's own avatar
                    // sprite is shown instead of one chosen by the opponent's avatar class.
                    if (BattleInitData.pvpOpponentData.userID == BlitzHelper.currentUser.ID)
                        UI.Util.SetPlayerAvatarSprite(m_PvpEnemyAvatar); 
                    else
                        UI.Util.SetAvatarSprite(m_PvpEnemyAvatar, BattleInitData.pvpOpponentData.avatarClassID, 86);
                }

                // An empty username shows the localized unknown-user text. Any other name goes
                // through GameUtil.DecodeNonAsciiString before it is shown.
                if (BattleInitData.pvpOpponentData.username != string.Empty)
                {
                    PvpEnemyName.text = GameUtil.DecodeNonAsciiString(BattleInitData.pvpOpponentData.username);
                }
                else
                {
                    PvpEnemyName.text = ScriptLocalization.TXT_SCRIPTS_Generic_UnknownUser;
                }


                PvpEnemyTrophies.text = Core.Util.FormatNumber(BattleInitData.pvpOpponentData.numTrophies).ToString();
            }
            else
            {
                PvpEnemyInfo.SetActive(false);
            }

        }

		// The progress text starts empty. updateProgressText fills it later, or Update does in a
		// draft dungeon.
		LocUtil.AssignText(progressText, Str.EMPTY);
    }

	/// <summary>
	/// The wave number is shown 1-based. currentWave 0 with three enemy teams passes 1 and 3 to the
	/// localized wave string. Draft dungeons skip this because Update writes the timer and floor
	/// name into the same text. In PvP, the trophy icon is picked by the tournament flag.
	/// </summary>
	public void updateProgressText(int currentWave)
    {
        if (!BattleInitData.draftDungeon)
        {
			LocUtil.LocalizeAndAssignText( progressText, "TXT_SCRIPTS_BattleUI_Wave", currentWave + 1, BattleInitData.enemies.Count );
        }

        if(BattleInitData.isPvP)
        {
            PvpEnemyTrophyIcon.SetSprite(UI.Util.GetPVPTrophyIcon(BattleInitData.tournament), false);
        }
    }

    public void TappedOutside()
    {
        skillSelectionPanel.dismissTooltip();
    }

    /// <summary>
    /// Text and alpha are set first. If an earlier message is still animating, its coroutine and
    /// zoop are stopped and the text is deactivated before the new animation starts from the
    /// beginning.
    /// </summary>
    public void ShowCombatInfoError(string message)
    {
        combatInfoError.text = message;
        combatInfoError.GetComponent<CanvasRenderer>().SetAlpha(1);

        // Check if we were in the middle of showing another message.
        // If so, stop that animation and restart anew
        if (combatInfoErrorAnimationCoroutine != null)
        {
            StopCoroutine(combatInfoErrorAnimationCoroutine);
            combatInfoErrorAnimationCoroutine = null;
            if (combatInfoError.GetComponent<ZoopAnimation>().IsZooping())
                ZoopAnimation.StopZooping(combatInfoError.gameObject);

            combatInfoError.gameObject.SetActive(false);
        }

        combatInfoErrorAnimationCoroutine = StartCoroutine(CombatInfoErrorAnimation());
    }

    /// <summary>
    /// Timeline: alpha is set to 1, the zoop plays to its end, the text holds for 2 seconds, fades
    /// linearly over 0.5 seconds, and is then deactivated.
    /// </summary>
    public IEnumerator CombatInfoErrorAnimation()
    {
        SetCombatInfoErrorAlpha(1);

        ZoopAnimation.StartZoop(combatInfoError.gameObject);

        while (combatInfoError.GetComponent<ZoopAnimation>().IsZooping())
        {
            yield return null;
        }

        yield return new WaitForSeconds(2);

        var fadeDuration = 0.5f;
        var alpha = 1f;
        var fadeEnd = Time.time + fadeDuration;

        while (alpha > 0)
        {
            // Remaining fade time divided by 0.5, clamped at 0. Halfway through, alpha is 0.5. The
            // loop checks alpha only after each yield, so one frame is drawn at alpha 0 before the
            // object is deactivated.
            alpha = Mathf.Max(0, (fadeEnd - Time.time) / fadeDuration);
            SetCombatInfoErrorAlpha(alpha);
            yield return null;
        }

        combatInfoError.gameObject.SetActive(false);
    }

    /// <summary>
    /// Outline and shadow alpha are kept at half the text alpha. At alpha 1 they get 0.5, and at
    /// 0.4 they get 0.2. Outline and Shadow components must be on the text's object.
    /// </summary>
    public void SetCombatInfoErrorAlpha(float alpha)
    {
        combatInfoError.GetComponent<CanvasRenderer>().SetAlpha(alpha);

        Color outlineColor = combatInfoError.GetComponent<Outline>().effectColor;
        outlineColor.a = alpha * 0.5f;
        combatInfoError.GetComponent<Outline>().effectColor = outlineColor;

        Color shadowColor = combatInfoError.GetComponent<Shadow>().effectColor;
        shadowColor.a = alpha * 0.5f;
        combatInfoError.GetComponent<Shadow>().effectColor = shadowColor;
    }

    /// <summary>
    /// Runs first in BattleOver for every mode, the intro battle included. It unbinds all overhead
    /// panels and resets the base time scale to 1.
    /// </summary>
    void BattleCleanUp()
    {
        bossCharacterUIHandler.ClearBattleCharacter();
        for (int i = 0; i < playerCharacterUIHandlers.Length; i++)
        {
            playerCharacterUIHandlers[i].ClearBattleCharacter();
        }

        for (int i = 0; i < opponentCharacterUIHandlers.Length; i++)
        {
            opponentCharacterUIHandlers[i].ClearBattleCharacter();
        }

        TimeScaleManager.SetBaseTimeScale(1.0f);

		// BattleOverData is emptied here, before any battle-over path adds rewards or friendship
		// totals to it.
		BattleOverData.Clear();

		// Battle is over - no need to keep blocking this.
		if ( PlayerPrefs.HasKey( "BattleStartAuthenticationSaved" ) )
			PlayerPrefs.DeleteKey( "BattleStartAuthenticationSaved" );
	}

	/// <summary>
	/// The result is recorded with DraftDungeonManager only while the dungeon is unlocked. A win in
	/// an unfinished, unlocked dungeon opens the post-battle menu. A loss, a finished dungeon or a
	/// locked dungeon opens the post-run summary. No server message is sent from here.
	/// </summary>
	void DraftDungeonBattleOver( bool playerWin, List<BattleCharacter> usedHeroes, List<BattleCharacter> defeatedEnemies )
	{
		if ( !Singleton<DraftDungeonManager>.Instance.IsLocked() )
			Singleton<DraftDungeonManager>.Instance.CompleteBattle( BattleManager.Instance().characterManager.heroes, playerWin );

		if (onBattleComplete != null)
			onBattleComplete(playerWin, QuestDB.BattleType.Draft, usedHeroes, defeatedEnemies);

		if ( playerWin && !Singleton<DraftDungeonManager>.Instance.IsDungeonComplete() && !Singleton<DraftDungeonManager>.Instance.IsLocked() )
		{
			draftDungeonPostBattle.Initialize();
		}
		else
		{
			draftDungeonPostRun.Initialize();
		}

		BattleInitData.lastBattleWon = playerWin;
	}

	/// <summary>
	/// Also called from Flee with playerWin false. It builds one row per hero and per enemy, plus
	/// pet rows, and sends them with the match result. lastBattleWon and potentialOpponentsData are
	/// updated at once, before the server replies.
	/// </summary>
	void PvPBattleOver(bool playerWin, List<BattleCharacter> usedHeroes, List<BattleCharacter> defeatedEnemies )
	{
		List<object> playerDetails = new List<object>();
		List<object> opponentDetails = new List<object>();
		List<object> playerPetInfos = new List<object>();
		List<object> opponentPetInfos = new List<object>();

		// Nested damage tables keyed by battle character. Each character's inner values are
		// summed. Keys are matched by character id, so every key sharing an id adds to the same
		// total.
		var PCdamage = QuestManager.Instance.GetDamageDealt(true);
		var Edamage = QuestManager.Instance.GetDamageDealt(false);

		// A hero's position is its index in usedHeroes. Its detail row and pet row get the same
		// number, which ties the two together.
		int heroCount = 0;
		foreach (BattleCharacter hero in usedHeroes)
		{
			float hp_value = hero.character.hp / hero.character.maxHP;

			float damage = 0;

			foreach (var j in PCdamage.Keys)
			{
				if (j.character.id == hero.character.id)
				{
					foreach (var k in PCdamage[j].Keys)
					{
						damage += PCdamage[j][k];
					}
				}
			}
			playerDetails.Add(new { classID = hero.character.classID, level = hero.character.level, hp = hp_value, displayPower = Mathf.RoundToInt( hero.character.displayPower ), dmg = damage, rank = hero.character.rank, position = heroCount, awakenLevel = hero.character.awakenedLevel });

			Pet heroPet = hero.character.activePet;
			if ( heroPet != null )
			{
				playerPetInfos.Add( new { petID = heroPet.itemID, unitID = heroPet.unitID, level = heroPet.level, primaryStat = heroPet.primaryStat, secondaryStat = heroPet.secondaryStat, tertiaryStat = heroPet.tertiaryStat, position = heroCount } );
			}

			heroCount++;
		}

		// Enemy positions run across all enemy teams flattened in order. Two teams of three give
		// positions 0 to 5.
		int opponentCount = 0;
		foreach (var team in BattleInitData.enemies)
		{
			foreach (var cardInfo in team)
			{
				float damage = 0;
				foreach (var j in Edamage.Keys)
				{
					if (j.character.id == cardInfo.id)
					{
						foreach (var k in Edamage[j].Keys)
						{
							damage += Edamage[j][k];
						}
					}
				}

				// Enemy values come from the setup data in BattleInitData.enemies, not from the
				// live battle characters.
				float hp_value = cardInfo.hp / cardInfo.maxHP;
				opponentDetails.Add(new { classID = cardInfo.classID, level = cardInfo.level, hp = hp_value, displayPower = Mathf.RoundToInt( cardInfo.displayPower ), dmg = damage, rank = cardInfo.rank, position = opponentCount });

				Pet opponentPet = cardInfo.activePet;
				if ( opponentPet != null )
				{
					opponentPetInfos.Add( new { petID = opponentPet.itemID, unitID = opponentPet.unitID, level = opponentPet.level, primaryStat = opponentPet.primaryStat, secondaryStat = opponentPet.secondaryStat, tertiaryStat = opponentPet.tertiaryStat, position = opponentCount } );
				}

				opponentCount++;
			}
		}

        // The callback stores the rewards. When the response has non-battle-end items, keys or
        // currency, it saves the raw JSON under the uncollected-rewards key. Reward handling runs
        // only on a win. The brawl fetch and PvP reward sequence need the PvP unlock level. The
        // event and analytics always run.
        ServerManager.Instance.SendMSG_pvpEndMatch(BattleInitData.pvpID, BattleInitData.pvpOpponentData.userID, playerWin,
            playerDetails, opponentDetails, defeatedEnemies, null, BattleInitData.pvpOpponentData.guildName, BattleInitData.pvpOpponentData.guildFlag, playerPetInfos, opponentPetInfos,
            (resp) =>
            {
                BattleOverData.AddRewardsFromResponse(resp);
                if (RewardSequencePVP2.HasNonBattleEndItems(resp) || resp.keysAdded != null || resp.curAdded != null)
                {
                    PlayerPrefs.SetString(menu_Pvp.UNCOLLECTED_REWARDS_JSON_KEY, resp.rawJson);
                }

                if (playerWin)
                {
                    BattleManager.RewardsReceived(resp, playerWin);
                }

                BlitzHelper.currentUser.pvpDailyKills = resp.pvpDayKills;

                int minLevel = GSLevelUnlock.ByFeature("pvp");
                if (BlitzHelper.currentUser.GetLevel() >= minLevel)
                {
                    Singleton<BrawlManager>.Instance.GetBrawl((Brawl brawl)=> 
                    {
                        // With no brawl returned, the fade and reward sequence are skipped.
                        if(brawl == null)
                        {
                            return;
                        }
                        // A UITintable is added if this object lacks one. At the end of the 0.65
                        // second fade the object is deactivated, which also runs OnDisable and
                        // removes the event subscriptions.
                        var tintable = GetComponent<UITintable>();

                        if (tintable == null)
                        {
                            tintable = this.gameObject.AddComponent<UITintable>();
                        }
                        tintable.StartFadeOut(0.65f, () => { tintable.gameObject.SetActive(false); });
                        this.rewardSequencePVP.PlaySequence(resp, brawl, playerWin);
                    }, null, true);
                }

                if (SingletonWithoutMonoBehaviour<SocialManager>.Instance.authenticationSuccessful)
                {
                    SingletonWithoutMonoBehaviour<SocialManager>.Instance.ReportPVPScore();
                }

                if (onBattleComplete != null)
                {
                    onBattleComplete(playerWin, QuestDB.BattleType.PVP, usedHeroes, defeatedEnemies);
                }

                Singleton<AnalyticsManager>.Instance.DoBattleEnd(resp, playerWin, null);
            });

        // After a won faked match, exactly one placement-match key is added: the first in
        // PvpDB.s_PlacementMatchkeys the user lacks. With the first two owned, the third is sent.
        // With all owned, none is.
        if ( BattleInitData.pvpFaked && playerWin )
        {
            for ( int i = 0; i < PvpDB.s_PlacementMatchkeys.Length; ++i )
            {
                if ( !BlitzHelper.currentUser.keys.ContainsKey( PvpDB.s_PlacementMatchkeys[ i ] ) )
                {
                    ServerManager.Instance.SendMSG_addKey( PvpDB.s_PlacementMatchkeys[i] );
                    break;
                }
            }
        }

        BattleInitData.lastBattleWon = playerWin;
		BattleInitData.potentialOpponentsData = null;
	}

    /// <summary>
    /// Sends the opponent, the result and the count of defeated enemies. Unlike PvP, the reply
    /// always plays the tournament reward sequence, with no level check or brawl fetch.
    /// lastBattleWon is set before the reply arrives.
    /// </summary>
    void TournamentBattleOver(bool playerWin, List<BattleCharacter> usedHeroes, List<BattleCharacter> defeatedEnemies)
    {
        ServerManager.Instance.SendMSG_tournamentEndMatch(BattleInitData.pvpOpponentData.userID, playerWin, defeatedEnemies.Count,
            (resp) =>
            {
                BattleOverData.AddRewardsFromResponse(resp);

                if (playerWin)
                {
                    BattleManager.RewardsReceived(resp, playerWin);
                }
                
                if (onBattleComplete != null)
                {
                    onBattleComplete(playerWin, QuestDB.BattleType.Tournament, usedHeroes, defeatedEnemies);
                }

                Singleton<AnalyticsManager>.Instance.DoBattleEnd(resp, playerWin, null);

                // Same fade-and-hide as the PvP path. A UITintable is added if missing, and
                // deactivating this object runs OnDisable.
                var tinatable = GetComponent<UITintable>();

                if (tinatable == null)
                {
                    tinatable = this.gameObject.AddComponent<UITintable>();
                }
                tinatable.StartFadeOut(0.65f, () => { tinatable.gameObject.SetActive(false); });
                this.rewardSequencePVP.PlayTournamentSequence(resp, playerWin);
            });

        BattleInitData.lastBattleWon = playerWin;
    }

	/// <summary>
	/// Battle is over. Check to see if response was a win or lose
	/// </summary>
	void BattleOver(bool playerWin, List<BattleCharacter> usedHeroes, List<BattleCharacter> defeatedEnemies)
	{
		// Dispatch order matters. The intro battle stops after cleanup. A draft dungeon battle
		// takes the draft path even if the tournament flag or pvpID is set, and tournament comes
		// before PvP. Only what is left goes through the PvE handling below.
		BattleCleanUp();

        if (IntroTutorialManager.isIntroBattle)
        {
            return;
        }
		
		if ( BattleInitData.draftDungeon )
		{
			DraftDungeonBattleOver( playerWin, usedHeroes, defeatedEnemies );
			return;
		}

        if (BattleInitData.tournament)
        {
            TournamentBattleOver(playerWin, usedHeroes, defeatedEnemies);
            return;
        }
		
		if ( BattleInitData.pvpID > 0 )
		{
			PvPBattleOver( playerWin, usedHeroes, defeatedEnemies );
			return;
		}

		if ( playerWin )
		{
			// The invasion event is told of PvE wins only.
			InvasionEvent.BattleComplete();
		}

		// Every ordered pair of distinct units gets 50 friendship exp plus the dev boost. Three
		// heroes make 6 entries, because A with B and B with A are both added. Units are compared
		// by unitID, so two heroes of the same class still form a pair.
		BattleOverData.classFriendshipGained = new Dictionary<int, Dictionary<int, int>>();
		List<FriendshipObj> uFriendList = new List<FriendshipObj>();
		foreach (Character hero1 in BattleInitData.heroes)
		{
			foreach (Character hero2 in BattleInitData.heroes)
			{
				FriendshipObj friendshipObj = new FriendshipObj();
				if ( hero1.unitID != hero2.unitID )
				{
					friendshipObj.classID1 = hero1.classID;
					friendshipObj.classID2 = hero2.classID;
					friendshipObj.exp = 50 + DevCheats.devFriendBoost;
					uFriendList.Add( friendshipObj );
				}
			}
		}		

		// Skipped for battle tests and for a team with fewer than two units. classFriendshipGained
		// is still filled below.
		if ( !BattleInitData.isBattleTest && uFriendList.Count > 0 )
			BlitzHelper.currentUser.AddFriendShip( uFriendList );


		// Totals exp per class pair. Heroes of classes 5, 5 and 7 with no dev boost give
		// [5][5]=100, [5][7]=100 and [7][5]=100, since each ordered pair appears twice.
		for (int i = 0; i < uFriendList.Count; i++)
		{
			int classID1 = uFriendList[i].classID1;
			int classID2 = uFriendList[i].classID2;
			int amount = uFriendList[i].exp;

			if (BattleOverData.classFriendshipGained.ContainsKey(classID1))
			{
				if (BattleOverData.classFriendshipGained[classID1].ContainsKey(classID2))
				{
					BattleOverData.classFriendshipGained[classID1][classID2] += amount;
				}
				else
				{
					BattleOverData.classFriendshipGained[classID1][classID2] = amount;
				}
			}
			else
			{
                Dictionary<int, int> d = new Dictionary<int, int> { { classID2, amount } };
				BattleOverData.classFriendshipGained.Add(classID1, d);
			}
		}


		// fade out combat and start things depending on if the player won or lost the battle
		if (!playerWin)
		{
            // On a loss, the combat UI fades first. Its callback destroys both teams' objects,
            // shows the defeat canvas and starts DefeatedWait, which sends the server message for
            // the loss.
            combatUITint.StartFadeOut(FADE_DURATION, 
                () =>
                {
                    combatUITint.gameObject.SetActive(false);

                    List<BattleCharacter> player_bcs = BattleManager.Instance().GetHeroTeam();
                    for (int i = 0; i < player_bcs.Count; i++)
                    {
                        if (player_bcs[i].gameObject != null)
                            Destroy(player_bcs[i].gameObject);

                    }
                    List<BattleCharacter> enemy_bcs = BattleManager.Instance().GetEnemyTeam();
                    foreach (BattleCharacter enemy_bc in enemy_bcs) 
                    {
                        if(enemy_bc != null)
                            Destroy(enemy_bc.gameObject);
                    }

                    if (defeatCanvas != null)
                        defeatCanvas.SetActive(true);

                    StartCoroutine(DefeatedWait(playerWin, uFriendList, defeatedEnemies));
                });
		} 
		else  // victory
		{
			// On a win, the combat UI only fades and hides. The reward screen is set up later from
			// the server response.
			combatUITint.StartFadeOut(FADE_DURATION, () => { combatUITint.gameObject.SetActive(false); });
		}


		// Battle tests go straight to the village. With a non-zero battle ID, a win sends
		// battleOver with survival data and the current wave and hands the reply to
		// BattleOverCoroutine. A loss here only reports analytics. With battle ID 0 outside a
		// test, nothing more happens here.
		BattleInitData.lastBattleWon = playerWin;
		if ( BattleInitData.isBattleTest )
		{
			Singleton<PostBattleClearManager>.Instance.EnterVillage();
		}
		else if (BattleInitData.GetBattleID() != 0)
		{
			if ( playerWin )
			{
				// player will be forwarded to the victory screen after this battle
				//  so clear this key so that the final summary battle does not come up
				if ( BattleDB.s_Battles.ContainsKey( BattleInitData.GetBattleID() ) && !BattleInitData.battleHasBeenBeatenBefore )
					PlayerPrefs.SetInt( MapMissionPanel.RECENT_BATTLE_WIN_KEY, BattleDB.s_Battles[ BattleInitData.GetBattleID() ].winKey );

				// Each used hero is reported as surviving when its death handler says it is not
				// dead.
				List<UnitSurviveObj> unitSurviveList = new List<UnitSurviveObj>();
				for (int i = 0; i < usedHeroes.Count; i++)
				{
					UnitSurviveObj unitSurviveObj = new UnitSurviveObj();
					unitSurviveObj.survived = !usedHeroes[i].deathHandler.IsDead();
					unitSurviveObj.classID = usedHeroes[i].character.classID;
					unitSurviveList.Add( unitSurviveObj );
				}
				ServerManager.Instance.SendMSG_battleOver(playerWin, uFriendList.ToArray(),
					defeatedEnemies, unitSurviveList,
					BattleManager.Instance().currentWave,
					(resp) =>
					{
						StartCoroutine(BattleOverCoroutine(playerWin, usedHeroes, defeatedEnemies, resp));
					});
			}
			else
			{
				Singleton<AnalyticsManager>.Instance.DoBattleEnd(null, playerWin, null);
			}
		}
    }

    /// <summary>
    /// Has no yield before yield break, so it runs to completion inside StartCoroutine. On a
    /// missing or failed response, it shows a popup whose OK button flees through a battle options
    /// menu found in the scene, or enters the village if none exists. On success, it stores the
    /// rewards, prepares the PvE reward sequence, raises the event with the zone ID, reports
    /// analytics and sets BattleOverResponseReceived.
    /// </summary>
    IEnumerator BattleOverCoroutine(bool playerWin, List<BattleCharacter> usedHeroes, List<BattleCharacter> defeatedEnemies, ServerObj_Response resp = null)
    {
        if ( resp == null || resp.success == false )
        {
            Debug.LogError(resp == null ? "BattleUIManager.BattleOverCoroutine: Null battle over response." : "BattleUIManager.BattleOverCoroutine: Battle over server call returned success false.");
            PopupManager.Instance().NewOkayPopup(ScriptLocalization.TXT_SCRIPTS_Connection_ErrorCompletingBattle, ScriptLocalization.TXT_SCRIPTS_Connection_IssueFinalizingBattle, ()=>
            {
                var battleOptions = FindObjectOfType<menu_BattleOptions>();
                if ( battleOptions != null )
                {
                    battleOptions.FleeNoQuestionsAsked();
                }
                else
                {
                    Singleton<PostBattleClearManager>.Instance.EnterVillage();
                }
            });
            yield break;
        }

        BattleOverData.AddRewardsFromResponse(resp);
        rewardSequencePVE.Setup( resp );

        if (onBattleComplete != null)
        {
            onBattleComplete(playerWin, QuestDB.BattleType.PVE, usedHeroes, defeatedEnemies, BattleInitData.zoneID);
        }

        Singleton<AnalyticsManager>.Instance.DoBattleEnd(resp, playerWin, null);
        BattleOverResponseReceived = true;
	}

	/// <summary>
	/// Turn updates always pass true for isTurnStart.
	/// </summary>
	void charTurnUpdate( List<TurnOrderData> data )
	{
		UpdateOverheadPanels( data, true );
	}

    /// <summary>
    /// Clears every panel's hide flag, then binds each turn entry's character to its panel. A boss
    /// entry uses the boss panel and hides the wave progress text's parent. Player and opponent
    /// panels are then de-overlapped as two separate groups.
    /// </summary>
    void UpdateOverheadPanels(List<TurnOrderData> data, bool isTurnStart = false)
    {
        showAllOverheadPanels();
        bool hasBoss = false;

        // Update all active overhead panels
        foreach (TurnOrderData d in data)
        {
            if (d == null) continue;

            DMCharacterUIHandler uiHandler = FindCharacterUIHandler(d.battleCharacter);
            if (d.isBoss)
            {
                bossCharacterUIHandler.gameObject.SetActive(true);
                bossCharacterUIHandler.SetBattleCharacter(d.battleCharacter);
                hasBoss = true;
            }
            else
            {
                uiHandler.SetBattleCharacter(d.battleCharacter);
            }
        }

        // Show wave text
        if (!hasBoss)
        {
            progressText.transform.parent.gameObject.SetActive(true);
        }
        else
        {
            progressText.transform.parent.gameObject.SetActive(false);
        }

        // Handle Cases where two cards overlap.
        CorrectOverheadPanelOverlap(playerCharacterUIHandlers);
        CorrectOverheadPanelOverlap(opponentCharacterUIHandlers);

		// target is the field SetTarget writes. Once any target has been set, every later turn
		// update deselects the bottom panel.
		if ( target != null )
			bottomPanel.Deselect();
    }

    BattleCharacter target;
    BattleCharacter selectedTarget = null;

    /// <summary>
    /// The remembered enemy target is read from the skill manager's targeted character, not from
    /// targetedCharacter. skillSelected sets both to the same value before calling here. The bottom
    /// panel is selected only in PLAYER_SKILL_SELECTION state. All previews and bonus-damage
    /// effects are reset before the new preview, and indirect-damage skills show each target's
    /// affinity modifier.
    /// </summary>
    public void SetTarget(BattleCharacter targetedCharacter, bool userInitiated = false)
    {
        target = targetedCharacter;

        BattleCharacter user = bm.characterTurnManager.activeCharacter;
        Skill checkSkill = user.selectedSkill;
        if (checkSkill.targetType != SkillTargetType.Allies && checkSkill.targetType != SkillTargetType.AlliesExclusive)
        {
            lastEnemyTarget = BattleManager.Instance().skillManager.m_TargetedCharacter;
        }
        List<BattleCharacter> skilltargets = bm.setupTargetIndicators(user.character, checkSkill);

        if (BattleManager.GetCurrentState() == BattleManager.BattleState.PLAYER_SKILL_SELECTION)
        {
            bottomPanel.Select(targetedCharacter);
        }

        for (int i = 0; i < playerCharacterUIHandlers.Length; i++)
        {
            playerCharacterUIHandlers[i].ClearBonusDamageEffects();
            playerCharacterUIHandlers[i].StartNewPreview();
        }
        for (int i = 0; i < opponentCharacterUIHandlers.Length; i++)
        {
            opponentCharacterUIHandlers[i].ClearBonusDamageEffects();
            opponentCharacterUIHandlers[i].StartNewPreview();
        }
        bossCharacterUIHandler.StartNewPreview();
        bossCharacterUIHandler.ClearBonusDamageEffects();
        for (int i = 0; i < skilltargets.Count; i++)
        {
            if (checkSkill.doesIndirectDamage)
            {
                float bonusModifier = 1f;
                bonusModifier = user.character.GetAffinityDamageModifier(skilltargets[i].character);
                skilltargets[i].currentUIHandler.ShowBonusDamageEffect(bonusModifier);
            }
        }
        checkSkill.PreviewSkill(skilltargets, target);
    }

    /// <summary>
    /// Bosses use the boss panel whatever their team. Others are picked by team and teamIndex. With
    /// 4 player panels and teamIndex 5, it logs "Have 4 need 6" and returns panel 0, so two
    /// characters can share one panel.
    /// </summary>
    public DMCharacterUIHandler FindCharacterUIHandler( BattleCharacter battleCharacter )
    {
        if ( battleCharacter.character.isBoss )
        {
            return bossCharacterUIHandler;
        }

        if ( battleCharacter.isHeroTeam )
        {
            if ( battleCharacter.teamIndex < playerCharacterUIHandlers.Length )
            {
                return playerCharacterUIHandlers[ battleCharacter.teamIndex ];
            }
            else
            {
                Debug.LogError( "BattleUIManager.GetCharacterUIHandler: Need more player character ui handlers. Have " + playerCharacterUIHandlers.Length + " need " + ( battleCharacter.teamIndex + 1 ) + "." );
                return playerCharacterUIHandlers[ 0 ];
            }
        }
        
        if ( battleCharacter.teamIndex < opponentCharacterUIHandlers.Length )
        {
            return opponentCharacterUIHandlers[ battleCharacter.teamIndex ];
        }
        else
        {
            Debug.LogError( "BattleUIManager.GetCharacterUIHandler: Need more opponent character ui handlers. Have " + opponentCharacterUIHandlers.Length + " need " + ( battleCharacter.teamIndex + 1 ) + "." );
            return opponentCharacterUIHandlers[ 0 ];
        }
    }

    /// <summary>
    /// Turns a vertical shift in screen pixels into a world-space height change. Rays from the
    /// panel centre and from the shifted point hit a vertical plane through the character that
    /// faces the camera horizontally, since its normal has y zeroed. The difference in world y is
    /// added to overheadOffset, and it is negative when moving down.
    /// </summary>
    void AdjustOverheadOffset( BattleChar battleChar, Vector2 center, float screenYOffset, bool adjustUpwards )
    {
        var originalPoint = Camera.main.ScreenPointToRay( center );
        var offsetVector = ( adjustUpwards ? Vector2.up : Vector2.down ) * screenYOffset;
        var offsetPoint = Camera.main.ScreenPointToRay( center + offsetVector );

        var normal = Camera.main.transform.position - battleChar.transform.position;
        normal.y = 0f;

        var plane = new Plane( normal.normalized, battleChar.transform.position );

        float enter = 0f;
        // The Raycast result is not acted on. The distance it writes to enter is used either way.
        if ( !plane.Raycast( originalPoint, out enter ) ) {}

        float offsetEnter = 0f;
        if ( !plane.Raycast( offsetPoint, out offsetEnter ) ) {}

        var originalPlanePoint = originalPoint.GetPoint( enter );
        var offsetPlanePoint = offsetPoint.GetPoint( offsetEnter );

        battleChar.overheadOffset += offsetPlanePoint.y - originalPlanePoint.y;
    }

    /// <summary>
    /// The panel whose character is nearer the camera sorts first. Equal distances return false, so
    /// the later panel is appended after the earlier one.
    /// </summary>
    bool SortsBefore( DMCharacterUIHandler panel, DMCharacterUIHandler otherPanel )
    {
        var panelDistance = Vector3.Distance( panel.GetBattleCharacter().transform.position, Camera.main.transform.position );
        var otherPanelDistance = Vector3.Distance( otherPanel.GetBattleCharacter().transform.position, Camera.main.transform.position );

        return panelDistance < otherPanelDistance;
    }

    /// <summary>
    /// The list is ordered nearest first. Each panel is checked only against the panels before it,
    /// so nearer panels stay put and farther ones move. Each one is also made first sibling, which
    /// leaves the farthest drawn beneath the rest.
    /// </summary>
    void CorrectOverlap( List<DMCharacterUIHandler> panels, bool repositionUpwards )
    {
        for ( var i = 0; i < panels.Count; ++i )
        {
            var character = panels[ i ].GetBattleCharacter();
            var battleChar = character.battleChar;

            panels[ i ].SetAsFirstSibling();
            var bounds = panels[ i ].CalculateBounds();

            // Check all other panels for overlap
            bool didOverlap = false;
            for ( var j = 0; j < i; ++j )
            {
                var otherBounds = panels[ j ].GetBounds();
                if ( bounds.Overlaps( otherBounds ) )
                {
                    didOverlap = true;

                    if ( repositionUpwards )
                    {
                        // The move is the overlap plus a 1 pixel buffer. An earlier panel with
                        // yMax 200 and this panel's yMin 180 gives 21, so this panel moves up to
                        // start at 201.
                        var amountAbove = otherBounds.yMax - bounds.yMin;

                        amountAbove += 1f; // Buffer room

                        AdjustOverheadOffset( battleChar, bounds.center, amountAbove, true );

                        var offset = Vector2.up * amountAbove;
                        bounds.center += offset;                        
                    }
                    else
                    {
                        // Going down, this panel's yMax 220 against the earlier panel's yMin 200
                        // gives 21, which moves it down to end at 199.
                        var amountBelow = bounds.yMax - otherBounds.yMin;

                        amountBelow += 1f; // Buffer room

                        AdjustOverheadOffset( battleChar, bounds.center, amountBelow, false );

                        var offset = Vector2.up * amountBelow;
                        bounds.center -= offset;
                    }

                    // At least one collision was detected. Let's go back and retest against all the other panels again with new position
                    j = -1;
                }
            }

            if ( didOverlap )
            {
                // Only moved panels are repositioned from their new overheadOffset, and their
                // bounds are calculated again.
                panels[ i ].PositionUI();
                panels[ i ].CalculateBounds();
            }
        }
    }

    /// <summary>
    /// The top buffer is a property in reference-resolution units, scaled to pixels. A buffer of
    /// 100 at reference height 1080 on a 2160-pixel screen is 200 pixels, so the limit is 1960. A
    /// panel reaching 2000 is pushed down 40. A CanvasScaler must exist among this object's
    /// children, inactive ones included.
    /// </summary>
    void CorrectOffScreen( List<DMCharacterUIHandler> panels )
    {
        var canvasScaler = GetComponentInChildren<CanvasScaler>( true );
        var referenceTopScreenHeight = GSProperties.ByIdAsFloat( "battle screen top buffer" );
        var topScreenHeight = referenceTopScreenHeight / canvasScaler.referenceResolution.y * Screen.height;
        var screenLimit = Screen.height - topScreenHeight;

        for ( var i = 0; i < panels.Count; ++i )
        {
            var character = panels[ i ].GetBattleCharacter();
            var battleChar = character.battleChar;

            panels[ i ].SetAsFirstSibling();
            var bounds = panels[ i ].CalculateBounds();

            if ( bounds.yMax > screenLimit )
            {
                var amountAbove = bounds.yMax - screenLimit;

                AdjustOverheadOffset( battleChar, bounds.center, amountAbove, false );

                var offset = Vector2.up * amountAbove;
                bounds.center -= offset;

                panels[ i ].PositionUI();
            }
        }
    }

    void CorrectOverheadPanelOverlap( DMCharacterUIHandler[] panels )
    {
        // MAX_UNITS only sets the list's starting capacity. Panels in use are positioned and
        // placed by insertion sort, nearest character first.
        List<DMCharacterUIHandler> inUsePanels = new List<DMCharacterUIHandler>( subMenu_HeroPicker.MAX_UNITS );
        for ( var i = 0; i < panels.Length; ++i )
        {
            if ( panels[ i ].IsInUse() )
            {
                panels[ i ].PositionUI();

                var placedInOrder = false;
                for ( var j = 0; j < inUsePanels.Count; ++j )
                {
                    if ( SortsBefore( panels[ i ], inUsePanels[ j ] ) )
                    {
                        placedInOrder = true;
                        inUsePanels.Insert( j, panels[ i ] );
                        break;
                    }
                }

                if ( !placedInOrder )
                {
                    inUsePanels.Add( panels[ i ] );
                }
            }
        }

        // resposition up, resolving conflicts upwards
        CorrectOverlap( inUsePanels, true );
        CorrectOffScreen( inUsePanels );

        // repostion down, resolving conflicts downwards
        CorrectOverlap( inUsePanels, false );
    }

    /// <summary>
    /// Passes userInitiated as true, so picking the same skill index twice acts as a press and goes
    /// straight to charClicked.
    /// </summary>
    public void tutorialSkillSelect(int skillIndex)
    {
        skillSelected(skillIndex, true);
    }

    // says it's user-initiated even though it's not, since this is primarily just a setter function
    void skillSelected(int skillIndex, bool userInitiated)
    {
        // An index outside activeSkills logs an error and changes nothing. A press is a
        // user-initiated pick of the skill that is already selected. The current target is kept if
        // it is still possible. Otherwise a default is chosen. A press then clicks that target,
        // and any other pick only previews it through SetTarget.
        BattleCharacter user = bm.characterTurnManager.activeCharacter;
        if (skillIndex < 0 || skillIndex >= user.activeSkills.Count)
        {
            Debug.LogError("BattleUIManager.skillSelected: Selected skill " + skillIndex.ToString() + " index out of range.");
            return;
        }

        bool hasPressedRequested = userInitiated && user.selectedSkill == user.activeSkills[skillIndex];
        user.selectedSkill = user.activeSkills[skillIndex];
        Skill checkSkill = bm.characterTurnManager.activeCharacter.activeSkills[skillIndex];
        List<BattleCharacter> targets = SkillTargetManager.SkillTarget.ToCharacterList(SkillTargetManager.GetAllPossibleTargets(bm.characterTurnManager.activeCharacter, bm.characterTurnManager.activeCharacter.selectedSkill));

        if (BattleManager.Instance().skillManager.m_TargetedCharacter == null || 
            !targets.Any(x => x.character.unitID == BattleManager.Instance().skillManager.m_TargetedCharacter.character.unitID))
        {
            // Only SkillTargetType.Allies matches here. An AlliesExclusive skill falls through to
            // the checks below.
            if (checkSkill.targetType == SkillTargetType.Allies)
            {
                // With no possible targets, the user becomes the target anyway. A press then still
                // shows the no-targets error, because targets.Count is 0.
                if (targets.Any(x => x == user) || targets.Count == 0)
                {
                    BattleManager.Instance().skillManager.m_TargetedCharacter = user;
                                        
                }
                else
                {
                    BattleManager.Instance().skillManager.m_TargetedCharacter = targets.First();
                }
            }
            else if (lastEnemyTarget != null &&
                        targets.Any(x => x.character.unitID == lastEnemyTarget.character.unitID))
            {
                BattleManager.Instance().skillManager.m_TargetedCharacter = lastEnemyTarget;
            }
            else if (targets.Count > 0)
            {
                if (checkSkill.doesIndirectDamage)
                {
                    // Each target is scored by the summed damage preview. Damage at or above the
                    // target's HP counts as HP times one plus the kill-shot bonus. With a bonus of
                    // 0.5, a 300 hit on 250 HP scores 375 and beats a 350 hit on 1000 HP.
                    // Comparisons are strict, so ties keep the earlier target, and if every score
                    // is 0, targets[0] is kept.
                    float bestScore = 0f;
                    BattleCharacter bestTarget = targets[0];

                    foreach (var t in targets)
                    {
                        var effects = checkSkill.SpawnEffects(user, t);
                        var t_score = effects.Sum(x => x.damagePreviewWithoutSequence);

                        if (t_score >= t.character.hp)
                        {
                            t_score = t.character.hp * (1f + GSProperties.ByIdAsFloat("kill shot default target bonus"));
                        }

                        if (t_score > bestScore)
                        {
                            bestScore = t_score;
                            bestTarget = t;
                        }
                    }

                    BattleManager.Instance().skillManager.m_TargetedCharacter = bestTarget;
                }
                else
                {
                    // The integer Random.Range excludes its upper bound, so any index from 0 to
                    // Count-1 can be picked.
                    BattleManager.Instance().skillManager.m_TargetedCharacter = targets[UnityEngine.Random.Range(0, targets.Count)];
                }
            }
        }

        if ( hasPressedRequested )
        {
            if ( targets.Count == 0 || BattleManager.Instance().skillManager.m_TargetedCharacter == null )
            {
                // Reached when a press finds no possible target or no targeted character.
                Instance().ShowCombatInfoError( ScriptLocalization.TXT_SCRIPTS_CombatInfo_NoPossibleTargets );
            }
            else
            {
                BattleManager.Instance().charClicked( BattleManager.Instance().skillManager.m_TargetedCharacter );
            }
        }
        else
        {
            SetTarget( BattleManager.Instance().skillManager.m_TargetedCharacter, userInitiated );
        }
    }

    public void initSkillMenu(List<Skill> data, Character character)
    {
        // Only the skill list is passed to the panel.
        skillSelectionPanel.init(data);
    }

    /// <summary>
    /// The counterpart to the previews SetTarget starts. It ends previews and bonus-damage effects
    /// on every panel, the boss panel included.
    /// </summary>
    public void hideSkillMenu()
    {
        skillSelectionPanel.hide();

        for (int i = 0; i < playerCharacterUIHandlers.Length; i++)
        {
            playerCharacterUIHandlers[i].EndPreview();
            playerCharacterUIHandlers[i].ClearBonusDamageEffects();
        }
        for (int i = 0; i < opponentCharacterUIHandlers.Length; i++)
        {
            opponentCharacterUIHandlers[i].EndPreview();
            opponentCharacterUIHandlers[i].ClearBonusDamageEffects();
        }
        bossCharacterUIHandler.EndPreview();
        bossCharacterUIHandler.ClearBonusDamageEffects();

    }

    public void minimizeOverheadPanels()
    {
    }

    /// <summary>
    /// Shows the bar only when a character is assigned. After clearBottomBar, it stays hidden until
    /// another character is set.
    /// </summary>
    public void showBottomBar()
    {
        if(bottomPanel.battleCharacter != null)
        {
            bottomPanel.mainPanel.gameObject.SetActive(true);
        }
    }

    public void clearBottomBar()
    {
        bottomPanel.mainPanel.gameObject.SetActive(false);
        bottomPanel.battleCharacter = null;
    }

    public void hideBottomBar()
    {
        bottomPanel.mainPanel.gameObject.SetActive(false);
    }

    /// <summary>
    /// Only clears the hide flags. The panels act on m_Hide themselves.
    /// </summary>
    public void showAllOverheadPanels()
    {
        for (int i = 0; i < playerCharacterUIHandlers.Length; i++)
        {
            playerCharacterUIHandlers[i].m_Hide = false;            
        }
        for (int i = 0; i < opponentCharacterUIHandlers.Length; i++)
        {
            opponentCharacterUIHandlers[i].m_Hide = false;            
        }
        bossCharacterUIHandler.m_Hide = false;
    }

    public void hideAllOverheadPanels()
    {
        for (int i = 0; i < playerCharacterUIHandlers.Length; i++)
        {
            playerCharacterUIHandlers[i].m_Hide = true;
        }
        for (int i = 0; i < opponentCharacterUIHandlers.Length; i++)
        {
            opponentCharacterUIHandlers[i].m_Hide = true;
        }
        bossCharacterUIHandler.m_Hide = true;
    }

    /// <summary>
    /// Tears down the battle manager's character, turn and skill managers and its defeated-enemy
    /// list, then destroys the map. After a forced GC it waits until Resources.UnloadUnusedAssets
    /// finishes, and only then builds the loss screen.
    /// </summary>
    IEnumerator DefeatedWait(bool playerWin, List<FriendshipObj> uFriendList, List<BattleCharacter> defeatedEnemies)
    {
        if (BattleManager.Instance().characterManager != null)
        {
            BattleManager.Instance().characterManager.CleanUp();
        }
        BattleManager.Instance().characterManager = null;
        BattleManager.Instance().characterTurnManager.CleanUp();
        BattleManager.Instance().characterTurnManager = null;
        if (BattleManager.Instance().skillManager != null)
        {
            BattleManager.Instance().skillManager.m_TargetedCharacter = null;
            BattleManager.Instance().skillManager = null;
        }
        BattleManager.Instance().defeatedEnemies.Clear();

        Destroy(BattleManager.Instance().map.gameObject);

        System.GC.Collect();
		AsyncOperation unloader = Resources.UnloadUnusedAssets();
		while ( !unloader.isDone )
		{
			yield return null;
		}
		

		// Use zoop animation to expand battle lost panel from 0 to 1
		ZoopAnimation.StartZoop(battleLostPanel.gameObject);

		// No retry button for PvP battles
        if (BattleInitData.pvpID > 0)
        {
            battleLostPanelButton.gameObject.SetActive(false);
        }


		// The battle-over message for a loss is sent from inside the model-load callback, so it
		// goes out only once loading reports back. A null model only skips the scaling. The defeat
		// sequence is set up only on a successful reply.
		MenuModelLoader.Load3DModel( 1012,
            Camera.main.transform,
            new Vector3( 0.0f, -1.72f, 24.0f ),
            Quaternion.Euler(0.0f, 180.0f, 0.0f),
            1.0f,
            Camera.main,
            this.gameObject,
			( GameObject go ) =>
			{
				if ( go )
				{
					go.transform.localScale = new Vector3( 0.27f, 0.27f, 0.27f );
				}

				ServerManager.Instance.SendMSG_battleOver(playerWin, uFriendList.ToArray(), defeatedEnemies, null, BattleManager.Instance().currentWave, resp =>
				{
					Debug.Log(resp != null ? resp.ToString() : "null");

					if (resp != null && resp.success)
					{
						defeatSequence.Setup(resp);
					}
				});
			},
			false );
    }

    /// <summary>
    /// In PvP, fleeing reports a loss with the current hero team and the enemies defeated so far,
    /// and goes no further. In a draft dungeon, the run is marked fled first. Every non-PvP flee
    /// ends in the village.
    /// </summary>
    public void Flee()
    {
		if ( BattleInitData.pvpID > 0 )
		{
			PvPBattleOver( false, BattleManager.Instance().GetHeroTeam(), BattleManager.Instance().defeatedEnemies );
            return;
        }

		if ( BattleInitData.draftDungeon )  // Darn, lost battle on DD run. Mark the week for completion.
		{
			Singleton<DraftDungeonManager>.Instance.FleeBattle();
		}

		Singleton<PostBattleClearManager>.Instance.EnterVillage();
    }

    /// <summary>
    /// wave is 1-based, and waveHasEventBanner is indexed by wave - 1. For wave 2 with a
    /// one-element list, the index is out of range, so the wave message is shown. The coroutine
    /// waits until both the banner and the wave sequences stop. The intro battle shows neither and
    /// waits a fixed 0.6 seconds.
    /// </summary>
    public IEnumerator ShowWaveIndicator(string areaName, string levelName, int wave, int maxWaves)
    {
        currentWave = wave;

        if (!IntroTutorialManager.isIntroBattle)
        {            
            if (wave - 1 < BattleInitData.waveHasEventBanner.Count && BattleInitData.waveHasEventBanner[wave - 1])
            {
                eventBannerPanel.ShowEventBanner(BattleInitData.eventID);
                eventBannerPanel.gameObject.SetActive(true);
            }
            else
            {
                waveIndicatorPanel.ShowWaveMessage(areaName, levelName, wave, maxWaves);
                waveIndicatorPanel.gameObject.SetActive(true);
            }

            while (waveIndicatorPanel.sequence.IsPlaying() || eventBannerPanel.sequence.IsPlaying())
            {
                yield return null;
            }
        }
        else
        {
            yield return new WaitForSeconds(0.6f);
        }
    }

    public void ShowSkillActivation(GSSkill skill)
    {
        skillActivationPanel.ShowSkill(skill);
    }

    /// <summary>
    /// Zeroes every hero's skill cooldowns, then rebuilds the skill menu for the active character
    /// so its buttons refresh.
    /// </summary>
    public void DevResetCooldowns()
    {
        foreach (BattleCharacter hero in bm.characterManager.heroes.Values)
        {
            foreach (Skill s in hero.activeSkills)
            {
                s.currentCooldown = 0;
            }
        }

        BattleCharacter user = bm.characterTurnManager.activeCharacter;
        this.initSkillMenu(user.activeSkills, user.character);
    }

    public void EnableBlackBackground(bool b)
    {
        // Toggles only the Image component. The object stays active.
        pauseBackground.enabled = b;
    }

    void Update()
    {
        if ( BattleInitData.draftDungeon )
        {
            // Unscaled time keeps the once-per-second refresh steady when the battle's time scale
            // changes.
            m_DDTextUpdateTimer -= UnityEngine.Time.unscaledDeltaTime;
            if ( m_DDTextUpdateTimer < 0f )
            {
                m_DDTextUpdateTimer = 1f;

                StringBuilder sb = new StringBuilder();

                // The timer is passed to SecToString as seconds, so under 600 (ten minutes) the
                // countdown is shown in a tinted color tag before the floor name. Above that, only
                // the floor name is shown.
                if ( Singleton<DraftDungeonManager>.Instance.GetTimer() < 600f )
                {
                    sb.Append( "<color=#FFA8A8FF>" );
                    sb.Append( TimeStringConverter.SecToString( Mathf.FloorToInt( Singleton<DraftDungeonManager>.Instance.GetTimer() ), TimeStringConverter.timeFormat.dayHourMinSec_Letters_ShowZeros ) );
                    sb.Append( "</color>   " );
                }

                sb.Append( LocUtil.Localize( Singleton<DraftDungeonManager>.Instance.GetCurrentFloor().floorName ) );

				LocUtil.AssignText( progressText, sb.ToString() );
            }
        }
    }


	// Notes
	[SerializeField] NotePanel m_NotePanel;
	/// <summary>
	/// Forwards the note and its invasion event to the serialized note panel.
	/// </summary>
	public void OpenNote( GSInvasionEventNotes note, InvasionEvent invasionEvent ) { m_NotePanel.OpenNote( note, invasionEvent ); }
}
