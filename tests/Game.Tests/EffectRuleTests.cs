/*
 * Runs each test on a fresh story battle. xUnit builds and disposes the class once per test, so
 * the constructor starts the battle from the map, waits for the map rule panel, picks the knight,
 * the druid and the first-wave blob and turns their crit off; Dispose flees and restores the map.
 * Tests reach effects three ways: Use and UseOnSelf run a skill's spawned effects through an
 * EffectProcessor, Spawn builds a one-off effect row to Apply directly, and Turn steps the hooks
 * that tick durations.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The effect rules a battle rests on, through the shipped skill and effect data, on the fighters of
/// a story battle started from the map: the dunes' battle holds on its map rule meanwhile.
/// </summary>
public class EffectRuleTests : IDisposable
{
	readonly BattleCharacter knight, druid, blob;

	public EffectRuleTests()
	{
		MapTests.Fight(MapTests.OpenMap(2), 1, 2);
		// Until returns whether the panel opened within 600. The fighters are looked up only after
		// that, once the battle is on the field.
		Assert.True(World.Until(() => BattleUIManager.Instance().mapRulePanel.IsOpen(), 600));
		knight = BattleManager.Instance().GetHeroTeam().Single(h => h.character.id == "hero_knight");
		druid = BattleManager.Instance().GetHeroTeam().Single(h => h.character.id == "hero_druid");
		blob = BattleManager.Instance().characterManager.enemies[0].Values.Single(e => e.character.id == "enemy_blob"); // the first wave, not yet started
		foreach (BattleCharacter bc in new[] { knight, druid, blob })
			bc.character.crit = -1f; // never a random crit: the hits below are exact
	}

	public void Dispose()
	{
		BattleTests.Flee();
		MapTests.Restore();
	}

	/// <summary>Applies a skill's target effects as a skill without an action controller does.</summary>
	static void Use(BattleCharacter caster, Skill skill, BattleCharacter target)
	{
		// UseSkillOnAllTargets gets a one-target list, so index 0 is the processor for that
		// target, and processEverything applies its effects.
		EffectProcessor.UseSkillOnAllTargets(skill, caster, new List<BattleCharacter> { target })[0].processEverything(caster, target, true);
	}

	static void UseOnSelf(BattleCharacter caster, Skill skill, BattleCharacter target)
	{
		// Spawns the skill's caster effects instead of its target effects (for shield bash, the
		// knight's own shield and guard buff) and passes the skill's passive flag along.
		new EffectProcessor(skill.SpawnCasterEffects(caster, target), skill.isPassive).processEverything(caster, target, true);
	}

	static Effect Spawn(string typeID, BattleCharacter caster, BattleCharacter target, int duration, StatType source = StatType.none, float fraction = 0f)
	{
		// statAffected is hp only when a source stat is given. Revive with maxHp and 0.5 then
		// heals by half the caster's maxHP, as the revive test expects. The effect is tied to the
		// caster's attack skill.
		GSEffect row = new GSEffect { id = "test_" + typeID, typeID = typeID, statAffected = source == StatType.none ? StatType.none : StatType.hp,
			statSource = source, statSourceFraction = fraction, duration = duration };
		return Effect.FromStaticEffect(row, caster.character.attackSkill, caster, target);
	}

	/// <summary>One full turn of the given fighter, as BattleManager runs it for every fighter on the field.</summary>
	void Turn(BattleCharacter active)
	{
		// Every fighter hears the turn start first. Then the active fighter's end-of-turn
		// coroutine is drained at once by MoveNext, so durations tick without waiting for frames.
		foreach (BattleCharacter bc in new[] { knight, druid, blob })
			bc.newTurnStarting(active);
		IEnumerator end = active.currentTurnEnding(active);
		while (end.MoveNext()) { }
	}

	[Fact]
	public void DamageIsReducedByTheTargetsDefenseUpToItsMaxAndByAffinity()
	{
		float defense = 0.9f; // above "defense max": clamped
		blob.character.defense = defense;
		Skill slash = knight.character.attackSkill;
		float amount = slash.SpawnEffects(knight, blob)[0].amount, hp = blob.character.hp;
		Use(knight, slash, blob);
		// Defense is clamped to the max before it cuts the hit. For example, with amount 40, a max
		// of 0.5 and an affinity modifier of 1, the blob would lose round(40 × 0.5 × 1) = 20.
		float expected = amount * (1f - Mathf.Min(defense, GSProperties.ByIdAsFloat("defense max"))) * knight.character.GetAffinityDamageModifier(blob.character);
		Assert.True(amount > 0f);
		Assert.Equal(Mathf.Round(expected), hp - blob.character.hp);
	}

	[Theory]
	[InlineData(1000f)]
	[InlineData(1f)]
	public void AShieldAbsorbsDamageUntilItBreaks(float shieldSize)
	{
		Skill bash = knight.character.skills.First(s => s.id == "skill_shield_bash");
		UseOnSelf(knight, bash, blob);
		Effect shield = knight.character.GetEffectsOfType(EffectType.Shield).Single();
		// A fresh shield's setAmount is its spawned amount, rounded. The test then overrides it
		// with the theory's size.
		Assert.Equal(Mathf.Round(shield.amount), shield.setAmount);
		shield.setAmount = shieldSize;
		float hp = knight.character.hp;
		Skill bite = blob.character.attackSkill;
		float damage = Mathf.Round(bite.SpawnEffects(blob, knight)[0].damagePreviewWithoutSequence);
		Use(blob, bite, knight);
		// With 1000 the shield soaks the bite and keeps the rest. With 1 it breaks and the knight
		// takes the overflow: a 30 bite costs 29 hp. A bite equal to the shield takes the break
		// branch.
		if (damage < shieldSize)
		{
			Assert.Equal(hp, knight.character.hp);
			Assert.Equal(shieldSize - damage, knight.character.shield);
		}
		else
		{
			Assert.Empty(knight.character.GetEffectsOfType(EffectType.Shield));
			Assert.Equal(hp - (damage - shieldSize), knight.character.hp);
		}
	}

	[Fact]
	public void AStunStopsItsHolderAndItsCounterAndEndsAfterTheHoldersTurn()
	{
		Spawn("Counter", blob, knight, 3).Apply();
		Assert.True(blob.character.HasEffect(EffectType.Counter));
		Effect stun = knight.character.skills.First(s => s.id == "skill_shield_bash").SpawnEffects(knight, blob).First(e => e.type == EffectType.Stun);
		// Applying the stun strips the blob's counter at once. The stun holds through the knight's
		// turn and ends only when the blob's own turn closes.
		stun.Apply();
		Assert.True(blob.character.IsRenderedInactive());
		Assert.False(blob.character.HasEffect(EffectType.Counter));
		Turn(knight);
		Assert.True(blob.character.IsRenderedInactive());
		Turn(blob);
		Assert.False(blob.character.IsRenderedInactive());
	}

	[Fact]
	public void ABuffRaisesItsStatAndExpiresAfterItsDurationInItsHoldersTurns()
	{
		float defense = knight.character.Defense;
		UseOnSelf(knight, knight.character.skills.First(s => s.id == "skill_shield_bash"), blob);
		Effect guard = knight.character.GetEffectsOfType(EffectType.Buff).Single();
		// Guard lasts 2 and counts down only on its holder's turns. The blob's and druid's turns
		// leave it at 2, the knight's turn takes it to 1, and the knight's next turn removes the
		// buff and the shield with it and restores defense.
		Assert.Equal(2, guard.durationRemaining);
		Assert.True(knight.character.Defense > defense);
		Turn(blob);
		Turn(druid);
		Turn(knight);
		Assert.Equal(1, guard.durationRemaining);
		Turn(knight);
		Assert.False(knight.character.HasEffect(EffectType.Buff));
		Assert.False(knight.character.HasEffect(EffectType.Shield));
		Assert.Equal(defense, knight.character.Defense);
	}

	[Theory]
	[InlineData(true, false, true)]
	[InlineData(false, false, false)]
	[InlineData(true, true, false)]
	public void ReviveRaisesAFallenAllyUnlessBlocked(bool dead, bool blocked, bool revived)
	{
		// A fallen knight comes back at half the druid's maxHP, rounded. A living knight keeps its
		// hp. A revive block leaves hp at 0 and revived false.
		float heal = druid.character.maxHP * 0.5f; // the revive reads the caster's maxHp
		if (blocked)
			Spawn("ReviveBlock", blob, knight, 3).Apply();
		if (dead)
			knight.character.hp = 0f;
		float hp = knight.character.hp;
		new EffectProcessor(new List<Effect> { Spawn("Revive", druid, knight, 0, StatType.maxHp, 0.5f) }, false).processEverything(druid, knight, false);
		Assert.Equal(revived ? Mathf.Round(heal) : hp, knight.character.hp);
		Assert.Equal(revived, knight.revived);
	}

	[Theory]
	[InlineData(false, false, true)]
	[InlineData(true, false, false)]  // a holder stunned before it gains the counter can't strike back
	[InlineData(false, true, false)]  // a counter never sets off a counter
	public void ACounterStrikesTheAttackerBack(bool stunned, bool attackIsCounter, bool countered)
	{
		if (stunned)
			Spawn("Stun", blob, knight, 1).Apply();
		Spawn("Counter", knight, blob, 2).Apply();
		Skill bite = blob.character.attackSkill;
		bite.isCounter = attackIsCounter;
		float hp = blob.character.hp;
		IEnumerator attacked = knight.Attacked(blob, bite);
		knight.StartCoroutine(attacked);
		// In the two uncountered cases the wait runs out at 60. In the countered case the knight's
		// last skill must be its attack, flagged as a counter.
		Assert.True(World.Until(() => blob.character.hp < hp, 60) == countered);
		if (countered)
			Assert.True(knight.lastUsedSkill.skill.isCounter && knight.lastUsedSkill.skill.id == knight.character.attackSkill.id);
	}
}
