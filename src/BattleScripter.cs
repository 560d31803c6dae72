using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs a battle from a script instead of turns (story and intro battles). While one is in the
/// scene, s_ScriptedBattle is set: BattleManager stops after setting the battle up and this plays
/// the first wave in, then each scripted action in order, then ends the battle.
/// </summary>
public class BattleScripter : MonoBehaviour
{
	public static bool s_ScriptedBattle;

	[System.Serializable]
	public class ScriptedAction
	{
		public float m_Delay;
		public bool m_HeroCaster = true;
		public int m_CasterIndex;
		public int m_SkillIndex;
		public bool m_HeroTarget;
		public int m_TargetIndex;
	}

	public List<ScriptedAction> m_Actions = new List<ScriptedAction>();
	public bool m_PlayerWins = true;

	private void Awake()
	{
		s_ScriptedBattle = true;
	}

	private void OnDestroy()
	{
		s_ScriptedBattle = false;
	}

	private IEnumerator Start()
	{
		while (BattleManager.Instance() == null || !BattleManager.Instance().loadingComplete)
		{
			yield return null;
		}
		BattleManager battleManager = BattleManager.Instance();
		battleManager.currentWave = 0;
		foreach (BattleCharacter character in battleManager.GetEnemyTeam())
		{
			character.gameObject.SetActive(true);
		}
		yield return new WaitForSeconds(battleManager.map.StartOpponentMovement(0));
		foreach (BattleCharacter character in BattleManager.GetAllCurrentCharacters())
		{
			character.ApplyPassives(true, false);
		}

		foreach (ScriptedAction action in m_Actions)
		{
			yield return new WaitForSeconds(action.m_Delay);
			List<BattleCharacter> casters = action.m_HeroCaster ? battleManager.GetHeroTeam() : battleManager.GetEnemyTeam();
			List<BattleCharacter> targets = action.m_HeroTarget ? battleManager.GetHeroTeam() : battleManager.GetEnemyTeam();
			if (action.m_CasterIndex >= casters.Count || action.m_TargetIndex >= targets.Count)
			{
				Debug.LogError("BattleScripter: scripted action refers to a missing character.");
				continue;
			}
			BattleCharacter caster = casters[action.m_CasterIndex];
			Skill skill = caster.activeSkills[Mathf.Min(action.m_SkillIndex, caster.activeSkills.Count - 1)];
			yield return battleManager.StartAction(new ActionUseData(caster, targets[action.m_TargetIndex], skill, false));
		}
		battleManager.EndBattle(m_PlayerWins);
	}
}
