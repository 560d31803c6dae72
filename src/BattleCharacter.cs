/*
 * Wraps one combatant in a battle: it links a Character's data to its scene objects (the
 * BattleChar animator driver and the DeathEffects2 handler) and carries the per-battle state for
 * turns, skills, damage, healing, death and revival. BattleManager and skill code drive it through
 * a fixed cycle: init fills hp and the usable skill list; ApplyPassives and PlayPassives add
 * passive effects; newTurnStarting and currentTurnEnding tick effects and skill timers; Attacked,
 * ApplyDamage, Killed and Revive handle hits and death. CompareTo gives the turn order. A
 * value-update flag set during effect ticking stays raised for about one extra frame, and
 * LateUpdate clears it.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Core;

public class BattleCharacter : MonoBehaviour, IComparable<BattleCharacter>
{
	/// <summary>
	/// Raised only for boss characters; the receiver gets the character with its current and
	/// maximum hp.
	/// </summary>
	public delegate void bossCreated(BattleCharacter c, int hp, int maxHP);
	public static event BattleCharacter.bossCreated onBossCreated;

	public delegate void bossHPUpdated(float hp);
	/// <summary>
	/// Raised from ApplyDamage after each hit on a boss, with the hp left after the hit.
	/// </summary>
	public static event BattleCharacter.bossHPUpdated onBossHPUpdate;

	public Transform startingPos;
	public int teamIndex;
	public static readonly float WOUNDED_AMOUNT = 0.30f;
	public Character character;
	public CPUController cpuController;
	/// <summary>
	/// Non-passive skills in the order of character.skills; index 0 is treated as the basic attack,
	/// and newTurnStarting never silences, locks or cools it down.
	/// </summary>
	public List<Skill> activeSkills;
	public Skill selectedSkill;
	public bool isHeroTeam;
	public bool isFirstTurn;
	public bool isValidTarget;
	public bool revived;

	// Every character has one of these, with the exclusion of bosses.
	[NonSerialized] public DMCharacterUIHandler currentUIHandler;

	// Every battle character has both of these.
	[NonSerialized] public DeathEffects2 deathHandler;
	[NonSerialized] public BattleChar battleChar;

	// This is used by TutorialManager.
	[NonSerialized] public bool tutorialCantCrit;

	// Used for the Titan Passives.
	[NonSerialized] public Skill titanPassiveBonusSkill;

	// Keep track of the most recently used skill to allow revenge.
	[NonSerialized] public ActionUseData lastUsedSkill;

	public Color targettingColor = Color.blue;

	/// <summary>
	/// Set by SetValueUpdateRequired and cleared by LateUpdate one frame later, using
	/// m_ValueUpdateFrame as the one-frame delay.
	/// </summary>
	private bool m_ValueUpdateRequired;
	private bool m_ValueUpdateFrame;

	public int CompareTo(BattleCharacter other)
	{
	    // A null comparand counts as equal, not as lower.
	    if (other == null)
	        return 0;

	    // If one has the "go first" effect, then it will definitely go first.
	    bool hasGoFirst = character.HasEffect(EffectType.GoFirst);
	    bool otherHasGoFirst = other.character.HasEffect(EffectType.GoFirst);
	    // The character that has GoFirst sorts earlier: with this=true and other=false,
	    // false.CompareTo(true) is -1.
	    if (hasGoFirst != otherHasGoFirst) {
	        return otherHasGoFirst.CompareTo(hasGoFirst);
	    }

	    // Sort by highest speed first.
	    if (!Core.Util.ApproximatelyLowPrecision(other.character.Speed, character.Speed))
	        return other.character.Speed.CompareTo(character.Speed);

	    // If same speed, then sort by highest rarity.
	    if (other.character.rarity != character.rarity)
	        return other.character.rarity.CompareTo(character.rarity);

	    // If same rarity, then sort heroes before enemies.
	    if (other.isHeroTeam != isHeroTeam)
	        return other.isHeroTeam.CompareTo(isHeroTeam);

	    // Lastly, sort by highest power.
	    return other.character.displayPower.CompareTo(character.displayPower);
	}

	/// <summary>
	/// Must run after `character` is assigned. hp is set to maxHP twice, because DumpAllEffects and
	/// initSkills can change maxHP between the two points.
	/// </summary>
	public void init(bool isHeroTeam)
	{
		this.isHeroTeam = isHeroTeam;

		character.battleCharacter = this;

		if(character.isBoss && onBossCreated != null)
		{

		}

		if(character.isBoss && IntroManager.Get() != null)
		{
			IntroManager.Get().SetupBoss(this);
		}

		character.hp = character.maxHP;

		// clean and check up for buffs from equipment passives
		character.DumpAllEffects();

		name = "char " + character.id;
		this.initSkills();

		character.hp = character.maxHP;

		// In a draft dungeon, heroes carry their saved hp fraction forward; for example, hpPct 0.5
		// with maxHP 2000 starts the hero at 1000.
		if(isHeroTeam && BattleInitData.draftDungeon)
		{
			ServerObjects.DungeonUnit unit = Singleton<DraftDungeonManager>.Instance.GetCharacter(character.unitID);
			if(unit != null)
			{
				character.hp = unit.hpPct * character.maxHP;
			}
		}

	}

	/// <summary>
	/// Hashes the unitID with a " no hit" suffix when hitNumber is negative (the default -1), and
	/// with " hit N" otherwise. Each hit of one unit therefore gets its own id.
	/// </summary>
	public int GetBattleTextQueueID( int hitNumber = -1 )
	{
		// Text that blocks and affects the battle flow needs a unique "id" so that we can await it in skill code and make sure it is completely presented
		// before continuing on to the next event.  Since every unitID exists only once per battle, this is a good id to use.
		// The hitnumber is a way to add further uniqueness to the text.
		if( hitNumber < 0 )
		{
			return Animator.StringToHash( Core.Str.Build( character.unitID.ToString() ," no hit" ) ); // Space inside the string is deliberate.
		}
		else
		{
			return Animator.StringToHash( Core.Str.Build( character.unitID.ToString() ," hit ",hitNumber.ToString() ) );  // Space before hit is deliberate.
		}
	}

	static void RemoveAllNonPermanentEffects(List<Effect> effects) {
	    // Walks backward so that RemoveAt does not shift entries that have not been checked yet;
	    // null entries are dropped as well.
	    for (int i = effects.Count - 1; i >= 0; i--) {
	        if (effects[i] == null || !effects[i].isPermanent) {
	            effects.RemoveAt(i);
	        }
	    }
	}

	/// <summary>
	/// With onlyPermanent, only permanent effects are kept; Revive uses this through
	/// ApplyPetEffects so that a revived character regains its pet bonuses without temporary ones.
	/// </summary>
	public void ApplyPassive(Skill skill, bool onlyPermanent = false)
	{
		if(skill.targetType == SkillTargetType.Caster)
		{
			// Caster caster effects.
    		var casterEffects = skill.SpawnCasterEffects(this, this);
    		var casterUnitEffects = skill.SpawnEffects(this, this);
    		if (onlyPermanent) {
    			RemoveAllNonPermanentEffects(casterEffects);
    			RemoveAllNonPermanentEffects(casterUnitEffects);
    		}
			var processor = new EffectProcessor(casterEffects, true);
			var processor2 = new EffectProcessor(casterUnitEffects, true);

			processor.processEverything(this, this, true);
			processor2.processEverything(this, this, true);

            foreach (Effect e in skill.spawnedCasterEffects) {
                Str.AddLine(new string[]{"      applying passive effect: \"" , e.id , "\""});
            }

            foreach (Effect e in skill.spawnedEffects) {
                Str.AddLine(new string[]{"      applying passive effect: \"" , e.id , "\""});
            }
		}
		else
		{
			// For other target types, one valid target is chosen at random (Random.Range excludes
			// the upper bound) and expanded into the skill's full hit set; with no valid target,
			// nothing is applied.
			List<SkillTargetManager.SkillTarget> list = SkillTargetManager.GetAllPossibleTargets(this, skill);
			if(list.Count == 0)
			{
				return;
			}
			var casterEffects = skill.SpawnCasterEffects(this, this);
			if (onlyPermanent) { RemoveAllNonPermanentEffects(casterEffects); }
			var processor = new EffectProcessor(casterEffects, true);

			BattleCharacter target = list[UnityEngine.Random.Range( 0, list.Count)].GetCharacter();
			List<BattleCharacter> targets = SkillManager.GetSkillHitTargets(skill, this, target);
			List<EffectProcessor> processors = new List<EffectProcessor>(targets.Count);
			for(int i=0; i<targets.Count; i++)
			{
				var effects = skill.SpawnEffects(this, targets[i]);
				if (onlyPermanent) { RemoveAllNonPermanentEffects(effects); }
				processors.Add(new EffectProcessor(effects, true));
			}

			// Every effect is spawned first; then the caster effects are processed against the
			// chosen target, and after them each hit target's own effects.
			processor.processEverything(this, target, true);

			for(int i=0; i<targets.Count; i++)
			{
				processors[i].processEverything(this, targets[i], true);
			}
		}
	}

	private void ApplyPetEffects(bool revive)
	{
		if (this.character.activePet != null && this.character.activePet.passiveSkill != null) {
      		// Passes revive as onlyPermanent, so that on revival only the pet's permanent effects
      		// are reapplied.
      		this.ApplyPassive(this.character.activePet.passiveSkill, revive);
		}
	}

	/// <summary>
	/// A hero uses the player's guild titan info, and an enemy uses the opponent's; with no
	/// matching info the skill field is left unchanged.
	/// </summary>
	private void ApplyTitanEffects()
	{
		// Everything passed to Titan Passive Effects is either cloned or new so there's no need for this to be onlyPermanent
		if( isHeroTeam && BattleInitData.playerGuildTitanInfo != null )
		{
			titanPassiveBonusSkill = GSGuildTitanPassiveBonus.GetGuildTitanPassiveSkill( this, BattleInitData.playerGuildTitanInfo.guildTitanID, BattleInitData.playerGuildTitanInfo.currentTitanLvl );
			if(titanPassiveBonusSkill != null)
			{
				ApplyPassive( titanPassiveBonusSkill );
			}
		}
		else if (!isHeroTeam && BattleInitData.opponentGuildTitanInfo != null)
		{
			titanPassiveBonusSkill = GSGuildTitanPassiveBonus.GetGuildTitanPassiveSkill( this, BattleInitData.opponentGuildTitanInfo.titanID, BattleInitData.opponentGuildTitanInfo.level );
			if(titanPassiveBonusSkill != null)
			{
				ApplyPassive( titanPassiveBonusSkill );
			}
		}
	}

	/// <summary>
	/// Applies pet effects, then titan effects, then passive skills. When applyAll is false,
	/// passives that have a controller are skipped, because PlayPassives runs them as animated
	/// actions instead; Revive passes true to reapply everything.
	/// </summary>
	public void ApplyPassives(bool applyAll, bool revive)
	{
		Str.AddLine( new string[] { "DEBUG LOG - BattleCharacter: \"" , character.id , "\"" } );
		Str.AddLine( new string[] { "   maxHP before passives: " , character.maxHP.ToString() } );

		ApplyPetEffects(revive);
		ApplyTitanEffects();
		foreach(Skill skill in character.skills)
		{
			if(!skill.isPassive || (!applyAll && skill.controller != null) )
			{
				continue;
			}

			ApplyPassive(skill);
		}

		Str.AddLine( new string[] { "   maxHP after passives: " , character.maxHP.ToString() } );
		foreach( Effect effect in character.GetAllEffects( true ) )
		{
			Str.AddLine( new string[] { "      applied passive effect: \"" , effect.id , "\" for duration " , effect.duration.ToString() } );
		}
		Debug.Log( Str.Finish() );
	}

	/// <summary>
	/// Runs each controller-driven passive as a full battle action against a random valid target,
	/// and skips passives that have no target.
	/// </summary>
	public IEnumerator PlayPassives()
	{
		foreach(Skill skill in character.skills)
		{
			if(!skill.isPassive || skill.controller == null)
			{
				continue;
			}
			List<SkillTargetManager.SkillTarget> possibleTargets = SkillTargetManager.GetAllPossibleTargets(this, skill);
			if(possibleTargets.Count == 0)
			{
				continue;
			}

			float maxHP = character.maxHP;
			BattleCharacter target = possibleTargets[UnityEngine.Random.Range( 0, possibleTargets.Count )].GetCharacter();
			yield return BattleManager.Instance().StartAction(new ActionUseData(this, target, skill, false) );
			// Scales hp by the change in maxHP so that the hp fraction stays the same; for
			// example, maxHP 1000→1200 moves hp 500 to 600. The result is never below 1.
			float percentChange = character.maxHP / maxHP;
			character.hp = Mathf.Max(Mathf.RoundToInt(character.hp * percentChange), 1);
		}
	}

	/// <summary>
	/// Resetting m_ValueUpdateFrame restarts the window, so the flag stays true through the end of
	/// the next LateUpdate after the latest call.
	/// </summary>
	public void SetValueUpdateRequired()
	{
		m_ValueUpdateRequired = true;
		m_ValueUpdateFrame = false;
	}

	public bool IsValueUpdateRequired()
	{
		return m_ValueUpdateRequired;
	}

	public void newTurnStarting(BattleCharacter activeCharacter)
	{
		// Called for every character at the start of each turn; activeCharacter is whoever is
		// acting, and effects tick down only on that character's own turn.
		bool isActiveCharacter = activeCharacter.character.unitID == character.unitID;

		if (activeSkills.Count > 0)
		{
			// Basic
			activeSkills[0].silenceDurationRemaining = 0;
			activeSkills[0].lockDurationRemaining = 0;
			activeSkills[0].currentCooldown = 0;

			// Skills
			for( int i = 1; i < activeSkills.Count; i++ )
			{
				// Silence
				activeSkills[i].silenceDurationRemaining = 0;
				List<Effect> effects = character.GetEffectsOfType( EffectType.Silence );
				for( int j = 0; j < effects.Count; j++ )
				{
					activeSkills[i].silenceDurationRemaining = Mathf.Max(activeSkills[i].silenceDurationRemaining, effects[j].durationRemaining );
				}

				// Skill lock
				activeSkills[i].lockDurationRemaining = 0;
				List<Effect> locks = character.GetEffectsOfType( EffectType.SkillLockout );
				for( int j = 0; j < locks.Count; j++ )
				{
					if( locks[j].LocksSkill( activeSkills[i] ) )
					{
						activeSkills[i].lockDurationRemaining = Mathf.Max(activeSkills[i].lockDurationRemaining, locks[j].durationRemaining );
					}
				}
			}

			// If it's my turn, reduce all of my skill cooldowns.
			if (isActiveCharacter)
			{
				for( int i = 1; i < activeSkills.Count; i++ )
				{
					activeSkills[i].currentCooldown--;
				}
			}

		}

		// Visits effects grouped by type in enum order. Death stops processing of the current
		// type's list, and each later type then stops at its first effect.
		foreach(EffectType effectType in Enum.GetValues(typeof(EffectType)).Cast<EffectType>())
		{
			List<Effect> effectsOfSameType = character.GetEffectsOfType(effectType);

			if(effectsOfSameType.Count > 0)
			{
				foreach(Effect effect in effectsOfSameType)
				{
					if(this.character.isDead)
					{
						break;
					}
					if(activeCharacter.character.unitID == character.unitID && !effect.isPermanent)
					{
						// Permanent effects never count down; marking a value update lets display
						// code notice the change.
						effect.durationRemaining--;
						SetValueUpdateRequired();
					}
					effect.OnTurnStart(activeCharacter);
				}
			}
		}
	}

	public IEnumerator currentTurnEnding(BattleCharacter activeCharacter)
	{
		// Waits for each effect's end-of-turn action in turn; waits at or below the epsilon are
		// skipped so that they cost no frame. Expired effects are removed only after all actions
		// have run.
		foreach(EffectType effectType in Enum.GetValues(typeof(EffectType)).Cast<EffectType>())
		{
			List<Effect> effectsOfSameType = character.GetEffectsOfType(effectType);
			if(effectsOfSameType.Count > 0)
			{
				foreach(Effect effect in effectsOfSameType)
				{
					if(character.isDead)
					{
						break;
					}
					float waitTime = effect.WaitForEndOfTurnAction( activeCharacter );
					if( waitTime > Util.SUPER_LOW_PRECISION_EPSILON )
					{
						yield return new WaitForSeconds(waitTime);
					}
				}
			}
		}
		List<Effect> toCleanUp = this.character.GetAllEffects(false).Where(x => x.ShouldBeRemoved()).ToList();
		this.character.RemoveEndingEffects();
	}

	/// <summary>
	/// False when there is no recorded action, when the character is inactive or charging, or when
	/// the recorded skill has no valid target now.
	/// </summary>
	public bool CanReuseLastSkill() {
		if (lastUsedSkill == null || character.IsRenderedInactive() || character.HasEffect(EffectType.ChargeUp)) { return false; }
		List<SkillTargetManager.SkillTarget> list = SkillTargetManager.GetAllPossibleTargets(this, lastUsedSkill.skill);
		return list != null && list.Count > 0;
	}

	#region Attacked Killed
	// Returning a value > 0.0f means that the BattleCharacter would still be alive after the kill.
	public float Killed()
	{
		// LastGasp should be called before removing effects, so that things like Reuse can use existing effects.
		// Since they cannot revive, we do not care if they are alive after this process.
		bool lastGaspTriggered = TryLastGasp();

		// TryReincarnate runs after this removal, so it only sees Deathless effects that survive
		// RemoveAllEffectsOnDeath.
		character.RemoveAllEffectsOnDeath();
		bool reincarnate = TryReincarnate();

		if (!reincarnate && character.isDead && !battleChar.recievedKillingHit){
			// This is needed in case we are delaying our character's deaths until the end of the turn.
			// Normally, once the killing hit is done, we'll play the death antimation. However, in some special cases,
			// there is some effect that we want to trigger that occurs after the hit, but still prior to the death effect.
			// We need to put the character into state such that their death animation effect does not trigger prior to
			// killing effect we want to trigger.
			//
			// An example of this is something like reflecting damage back upon death.  We want the reflected damage
			// to caused a hit effect, but without the death effect also playing.  The code below puts the character
			// into this limboland.

			// Trying triggering the death animation now
			Debug.Log(character.id + ".BattleCharacter.Killed: Delayed death completed.");
			this.battleChar.SetAnimatorDead (true);
			this.battleChar.TriggerAnimatorHit ();
		}

		// Reset so that the next death starts from the normal state.
		battleChar.recievedKillingHit = false;

		return (reincarnate || lastGaspTriggered) ? 1.0f : 0.0f;
	}

	public IEnumerator Attacked(BattleCharacter attacker, Skill skill)
	{
		// Effects of each type are handled together, and the coroutine then waits once for the
		// longest wait among them, not once per effect.
		foreach(EffectType effectType in Enum.GetValues(typeof(EffectType)).Cast<EffectType>())
		{
			List<Effect> effectsOfSameType = character.GetEffectsOfType(effectType);
			if(effectsOfSameType.Count > 0)
			{
				bool firstStack = true;
				float waitTime = 0;
				foreach(Effect effect in effectsOfSameType)
				{
					// Counter effects fire their counter skill only while the character can act
					// and the incoming skill is not itself a counter; otherwise they go through
					// the normal wait path below.
					if( effectType == EffectType.Counter && !character.IsRenderedInactive()
						&& (skill.isCounter == false) ) // added check to ensure counter-attacks can't trigger more counter attacks
					{
						CounterEffect counter = effect as CounterEffect;
						if (counter != null)
						{
							BattleManager battleManager = BattleManager.Instance();
							// Recorded before the counter starts, so that CanReuseLastSkill and
							// revenge logic see the counter as the latest action.
							this.lastUsedSkill = new ActionUseData(this, attacker, counter.counterSkill, false);
							yield return battleManager.skillManager.startSkill(this, attacker, counter.counterSkill, battleManager, true);
						}
					}
					else
					{
						// firstStack is true only for the first non-counter effect of this type.
						waitTime = Mathf.Max( waitTime, effect.WaitForAttackedAction( attacker, skill, firstStack ) );
						firstStack = false;
					}
				}
				if( waitTime > Util.SUPER_LOW_PRECISION_EPSILON )
				{
					yield return new WaitForSeconds(waitTime);
				}
			}
		}
	}
	#endregion

	#region duh

	/// <summary>
	/// Returns the whole heroes list when this character is a hero, and otherwise the enemy group
	/// that contains it. Returns an empty list when there is no BattleManager, and null when this
	/// character is in neither.
	/// </summary>
	public List<BattleCharacter> GetAllies()
	{
		if(BattleManager.Instance() == null)
		{
			return new List<BattleCharacter>();
		}
		List<BattleCharacter> list = BattleManager.Instance().characterManager.heroes.Values.ToList<BattleCharacter>();
		foreach(var me in list)
		{
			if(this == me)
			{
				return list;
			}
		}

		foreach(var dict in BattleManager.Instance().characterManager.enemies.Values)
		{
			List<BattleCharacter> eList = dict.Values.ToList<BattleCharacter>();
			foreach(var me in eList)
			{
				if(this == me)
				{
					return eList;
				}
			}
		}
		Debug.LogError("Could not find the allies for Character " + name + " and unitID " + character.unitID);
		return null;
	}

	public int GetSameRaceCount()
	{
		var allies = GetAllies();

		// Counts living allies of the same race and then subtracts one for this character; for
		// example, three living same-race allies including itself give 2.
		return allies.Count(x => !x.character.isDead && x.character.race == this.character.race) - 1; /* -1 for self */
	}

	#endregion

	/// <summary>
	/// Matchup bonuses apply only against the other team; a null or same-team character gives 0.
	/// </summary>
	private float ifOtherTeam(BattleCharacter battleCharacter, Func<float> f) {
		if ((battleCharacter == null) || (battleCharacter.isHeroTeam == this.isHeroTeam)) { return 0f; }
		return f();
	}

	public float RaceBonusAgainst(BattleCharacter battleCharacter) {
		return ifOtherTeam(battleCharacter, () => this.character.RaceBonusAgainstRace(battleCharacter.character.race));
	}

	public float RaceDefenseAgainst(BattleCharacter battleCharacter) {
		return ifOtherTeam(battleCharacter, () => this.character.RaceDefenseAgainstRace(battleCharacter.character.race));
	}

	public float AffinityBonusAgainst(BattleCharacter battleCharacter) {
		return ifOtherTeam(battleCharacter, () => this.character.AffinityBonusAgainstAffinity(battleCharacter.character.currentAffinity));
	}

	public float AffinityDefenseAgainst(BattleCharacter battleCharacter) {
		return ifOtherTeam(battleCharacter, () => this.character.AffinityDefenseAgainstAffinity(battleCharacter.character.currentAffinity));
	}

	#region skill menu
	/// <summary>
	/// Only non-passive skills become usable actions. Cooldowns start at 0 and the first one
	/// becomes the default selection; an empty list leaves selectedSkill unchanged.
	/// </summary>
	private void initSkills()
	{
		this.activeSkills = new List<Skill>();
		foreach(Skill baseSkill in character.skills)
		{
			if(baseSkill.isPassive)
			{
				continue;
			}

			var skillClone = baseSkill;
			skillClone.CacheStaticEffects();
			skillClone.currentCooldown = 0;

			this.activeSkills.Add(skillClone);
		}

		if(activeSkills.Count > 0)
		{
			selectedSkill = activeSkills[0];
		}
	}

	public void ShowReflectedTextTargetingThis( string iconImage, int hitNumber = -1 )
	{
		// Uses the same queue id as the other text helpers so that skill code can await the text.
		// This one is queued, while the others start immediately.
		BattleTextManager.QueueWorldText( battleChar.GetFixedMidPoint(), "status", I2.Loc.ScriptLocalization.TXT_SCRIPTS_BattleUI_Reflected, GetBattleTextQueueID(hitNumber), hitNumber, iconImage );
	}

	public void ShowInvulnerableTextTargetingThis( int hitNumber = -1 )
	{
		BattleTextManager.StartWorldText( battleChar.GetFixedMidPoint(), "status", I2.Loc.ScriptLocalization.TXT_SCRIPTS_BattleUI_Invulnerable, GetBattleTextQueueID(hitNumber), hitNumber );
	}

	public void ShowMissTextTargetingThis( int hitNumber = -1 )
	{
		BattleTextManager.StartWorldText( battleChar.GetFixedMidPoint(), "evasion", I2.Loc.ScriptLocalization.TXT_SCRIPTS_BattleUI_Miss, GetBattleTextQueueID(hitNumber), hitNumber );
	}

	public void ShowReviveTextTargetingThis( int hitNumber = -1 )
	{
		BattleTextManager.StartWorldText( battleChar.GetFixedMidPoint(), "heal", I2.Loc.ScriptLocalization.TXT_SCRIPTS_BattleUI_Revive, GetBattleTextQueueID(hitNumber), hitNumber );
	}


	#endregion

	public void ApplyDamage( BattleCharacter caster, float amount, bool triggerHit, string breakdown)
	{
		// Figure out if this hit killed us or not.
		bool wasAlive = ! this.character.isDead;
		// Records whether the target was held at exactly 1 hp before this hit, for the tutorial
		// miss text below.
		bool wasOnEdge = Mathf.Approximately( this.character.hp, 1.0f );

		// Damage is rounded to a whole number before it is applied; for example, 12.4 removes 12
		// hp.
		float roundedAmount = Mathf.Round(amount);

		breakdown += "rounded: " + roundedAmount + "\n";

		this.character.hp -= roundedAmount;

		// In non-intro tutorial battles outside PvP, heroes cannot drop below 1 hp.
		bool unvulnerable = this.isHeroTeam && IntroTutorialManager.isTutorial && !IntroTutorialManager.isIntroBattle && !(BattleInitData.pvpID > 0);
		this.character.hp = Mathf.Max( this.character.hp, unvulnerable ? 1 : 0 );

		Debug.Log("Damage breakdown: \n" + breakdown + "\n final health of target character " + this.character.hp);

		if (menu_BattleOptions.s_FullDamageBreakdownOn) {
			PopupManager.Instance().NewOkayPopup("Full Damage Breakdown", breakdown);
		}

		// Only the transition from alive to dead registers a kill, so hits on an already-dead
		// character are not counted twice.
		if (wasAlive && this.character.isDead)
		{
			BattleManager.Instance().charactersKilledThisTurn.Add(this);
			BattleManager.Instance().OnCharacterKilled( this );
		}

		if( unvulnerable && wasOnEdge )
		{
			// A protected hero that was already at 1 hp shows "Miss", because its hp cannot drop
			// any further.
			ShowMissTextTargetingThis( -1 );
		}

		if(this.character.isBoss && onBossHPUpdate != null)
		{
			onBossHPUpdate(this.character.hp);
		}

		ThresholdEffect.CheckThresholds(this.character);

		QuestManager.Instance.OnDamageApplied(caster, this, (int) roundedAmount);

		if( triggerHit ) {
			// The dead state is set before the hit trigger so that the hit animation moves into
			// death.
			if( character.isDead )
			{
				battleChar.SetAnimatorDead (true);
			}

			battleChar.TriggerAnimatorHit();
		}
	}

	/// <summary>
	/// A dead character cannot be healed. The result is clamped to [0, maxHP]; for example, hp 900
	/// of 1000 plus 250.4 gives 1150, which is clamped to 1000.
	/// </summary>
	public void ApplyHeal(float amount, bool triggerBuff, string breakdown)
	{
		if (character.isDead) {
			return;
		}
		float roundedAmount = Mathf.Round(amount);
		breakdown += "rounded: " + roundedAmount + "\n";
		character.hp += roundedAmount;
		character.hp = Mathf.Clamp(character.hp, 0, character.maxHP);
		breakdown += "(character hp clamped to maxHP)\n";
		Debug.Log("Heal amount breakdown:\n" + breakdown);

		if (menu_BattleOptions.s_FullDamageBreakdownOn) {
			PopupManager.Instance().NewOkayPopup("Full Heal Breakdown", breakdown);
		}

		ThresholdEffect.CheckThresholds(this.character);

		if (triggerBuff) {
			battleChar.TriggerAnimatorBuff();
		}
	}

	/// <summary>
	/// Does nothing if the character is alive. It re-enables the animator object that LateUpdate
	/// hid, adds the rounded amount, clamped to maxHP, and reapplies all passives, with pet effects
	/// limited to permanent ones.
	/// </summary>
	public void Revive(float amount)
	{
		if( !character.isDead )
		{
			Debug.Log(this.gameObject.name + "." + this.GetType().Name + ".Revive: Trying to revive a character that is not dead.");
			return;
		}
		this.revived = true;
		battleChar.GetAnimator().gameObject.SetActive(true);
		character.hp += Mathf.Round(amount);
		character.hp = Mathf.Clamp(character.hp, 0, character.maxHP);
		deathHandler.UndoDeath();
		ApplyPassives(true, true);
		ThresholdEffect.CheckThresholds(this.character);
	}

	public bool TryLastGasp()
	{
		// Every LastGasp effect fires its OnDeath, not only the first.
		var lastGaspEffectList = character.GetEffectsOfType(EffectType.LastGasp);

		if (lastGaspEffectList.Count > 0) {
			foreach(LastGaspEffect lg in lastGaspEffectList)
			{
				lg.OnDeath();
			}
			return true;
		}
		return false;
	}

	public bool TryReincarnate()
	{
		if( !character.isDead )
		{
			Debug.LogError("BattleCharacter.TryReincarnate: Trying to reincarnate a character which is not dead.");
		}

		var deathlessEffects = character.GetEffectsOfType(EffectType.Deathless);

		// Only the first Deathless effect is used, even when several exist.
		if (deathlessEffects.Count > 0) {
			DeathlessEffect effect = (DeathlessEffect) deathlessEffects[0];
			effect.OnDeath();
			return true;
		}

		return false;
	}

	private void Awake()
	{
		// The search includes inactive children, so the handler is found even while hidden; the
		// BattleChar search below covers active children only.
		deathHandler = GetComponentInChildren<DeathEffects2>(true);
		if (deathHandler == null)
		{
			Debug.LogError("BattleCharacter.Awake: Cannot find DeathEffects2 component on character " + name + ".", gameObject);
		}

		battleChar = GetComponentInChildren<BattleChar>();
		if (battleChar == null)
		{
			Debug.LogError("BattleCharacter.Awake: Cannot find BattleChar component on character " + name + ".", gameObject);
		}
		else
		{
			battleChar.battleCharacter = this;
		}
	}

	private void LateUpdate()
	{
		// The first LateUpdate after the flag is set only marks the frame; the next one clears the
		// flag.
		if( m_ValueUpdateRequired && m_ValueUpdateFrame )
		{
			m_ValueUpdateRequired = false;
			m_ValueUpdateFrame = false;
		}
		else if( m_ValueUpdateRequired )
		{
			m_ValueUpdateFrame = true;
		}

		if( character == null || character.isDead )
		{
			// The animator object is hidden only once the death handler reports dead and not still
			// dying, so the death animation can finish first.
			if( character == null || ( deathHandler != null && character.isDead && deathHandler.IsDead() && !deathHandler.IsDying() ) )
			{
				battleChar.GetAnimator().gameObject.SetActive(false);
			}
		}
	}

	public override string ToString() {
		return "{" + base.ToString() + "} " + (character != null ? character.id : name);
	}
}
