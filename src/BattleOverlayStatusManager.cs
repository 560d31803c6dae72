/*
 * When enabled, this component gives each character available in the battle's current wave one
 * status bar. It projects the character's overhead point onto the bar's top-level canvas and lifts
 * the bar 33 units. Bars left over are cleared.
 */
using Core;
using UnityEngine;
using UnityEngine.UI;

public class BattleOverlayStatusManager : MonoBehaviour
{
    [SerializeField]
    private DMStatusBar[] m_StatusBars = new DMStatusBar[0];

    private void OnEnable()
    {
        BattleManager battleManager = BattleManager.Instance();
        int barCount = 0;
        foreach (var character in battleManager.characterManager.getAvailableChars(battleManager.currentWave))
        {
            // Bars are filled in the order the characters are returned, so the array needs at
            // least as many bars as there are available characters.
            m_StatusBars[barCount].SetBattleCharacter(character);
            Canvas canvas = Util.GetComponentInHighestParent<Canvas>(m_StatusBars[barCount].transform);
            Vector3 point = character.battleChar.GetFixedOverheadPoint(0);
            m_StatusBars[barCount].transform.position = Util.ProjectOntoCanvas(point, canvas, 0.0f);
            m_StatusBars[barCount].GetComponent<RectTransform>().anchoredPosition += Vector2.up * 33;

            barCount++;
        }

        // Clears the bars beyond the last one used. With 3 bars and 2 characters, only bar index 2
        // is cleared.
        for(int i=barCount;i<m_StatusBars.Length;i++)
        {
            m_StatusBars[i].ClearBattleCharacter();
        }
    }
}
