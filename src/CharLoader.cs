/*
 * Starts asynchronous bundle loads for the model and skill controller assets of every character in
 * the battle. Each character's unitID keys two maps, one for the model handle and one for its list
 * of skill handles. Unload later releases both entries for a character.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using UI;
using UnityEngine;

public class CharLoader
{
    private Dictionary<int, BundleAssetHandle<GameObject>> m_ModelHandles = new Dictionary<int, BundleAssetHandle<GameObject>>(20);
    private Dictionary<int, List<BundleAssetHandle<GameObject>>> m_SkillHandles = new Dictionary<int, List<BundleAssetHandle<GameObject>>>(20);
    
    /// <summary>
    /// Heroes come first, followed by every enemy group flattened in group order. Null slots are
    /// skipped.
    /// </summary>
    public void Initialize()
    {
        var characters = BattleInitData.heroes.Concat(BattleInitData.enemies.SelectMany(x => x).ToList());
        
        foreach (var c in characters)
        {
            if (c == null)
            {
                continue;
            }
            DownloadSingleCharacter(c);
        }
    }

    /// <summary>
    /// Expects that the character's unitID was loaded earlier, since the dictionary indexer throws
    /// KeyNotFoundException for a missing key.
    /// </summary>
    public void Unload(BattleCharacter deadCharacter)
    {
        m_ModelHandles[deadCharacter.character.unitID].Unload();
        m_ModelHandles.Remove(deadCharacter.character.unitID);

        foreach (var handle in m_SkillHandles[deadCharacter.character.unitID])
        {
            handle.Unload();
        }
        m_SkillHandles.Remove(deadCharacter.character.unitID);
    }
    
    /// <summary>
    /// A second request for the same unitID is logged and ignored. Skills with no controller get no
    /// handle, so the list can be shorter than the skill count.
    /// </summary>
    public void DownloadSingleCharacter(Character c)
    {
        if (m_ModelHandles.ContainsKey(c.unitID))
        {
            Debug.LogError("CharLoader.DownloadSingleCharacter: Cannot download character with id \"" + c.id
                + "\", a handle already exists with the same unitID " + c.unitID + ".");
            return;
        }
        
        var handle = DMBundleUtil.LoadAssetAsync<GameObject>(c.resourceName);
        m_ModelHandles.Add(c.unitID, handle);

        var skillHandles = new List<BundleAssetHandle<GameObject>>(c.skills.Count);
        foreach (var skill in c.skills)
        {
            if (skill.controller != null)
            {
                skillHandles.Add(DMBundleUtil.LoadAssetAsync<GameObject>(skill.controller));
            }
        }
        m_SkillHandles.Add(c.unitID, skillHandles);
    }
}
