/*
 * Coroutine step that asks the character's mask handler to switch to this component's mask type.
 * It records that type as the character's affinity, both as the enum name and as localised text.
 * It then yields each frame until the handler reports the switch is done.
 */
using UnityEngine;


[RequireComponent(typeof(ActionController))]
public class ShardOfWhispersMaskSwitcher : MonoBehaviour
{
    [SerializeField] private SoWMaskType m_MaskType = SoWMaskType.None;

    //--------------------------------------------------------------------------------//
    public System.Collections.IEnumerator PerformMaskSwitch(ActionController actionController)
    {
        ShardOfWhispersMaskHandler maskHandler = actionController.character.GetComponentInChildren<ShardOfWhispersMaskHandler>();
        if(maskHandler == null)
        {
            Debug.LogError("ShardOfWhispersMaskSwitcher.Awake: No mask handler script in character " + actionController.character.name + ".");
        }
        else
        {
            maskHandler.m_SetMaskType = m_MaskType;
        }

        BattleCharacter battleChar = actionController.character.GetComponent<BattleCharacter>();
        if(battleChar == null)
        {
            Debug.LogError("ShardOfWhispersMaskSwitcher.Awake: No battle character script on character " + actionController.character.name + ".");
        }
        else
        {
            battleChar.character.currentAffinity = m_MaskType.ToString();
            battleChar.character.localizedAffinity = LocUtil.LocalizeEnum(m_MaskType);
        }

        // If no handler was found the loop ends at once, so the action is not held up.
        while(maskHandler != null && maskHandler.IsSwitchingMasks())
        {
            yield return null;
        }
    }
}
