/*
 * Fills the banner shown at a wave or event start and plays its animation sequence. For a wave it
 * sets the area and wave texts; for an event it sets the title and optional icon. Labels are
 * resized to their text and placed on either side of the anchor. The panel deactivates itself in
 * Awake.
 */
using UnityEngine;
using UnityEngine.UI;

public class WaveIndicatorPanelBehaviour : MonoBehaviour
{
  public Core.UI.UISizeFromText area;
  public UnityEngine.UI.Text    areaText;
  public Text                   fightText;
  public Text                   eventText;
  public GameObject             icon;
  public Core.UI.UISizeFromText wave;
  public UnityEngine.UI.Text    waveText;
  public GameObject             waveIconContainer;
  public SpriteSwapper          waveIcon;
  public UIAnimationSequence    sequence;

  public Color fightColor;
  public Color waveColor;

  public void Awake() { gameObject.SetActive(false); }
  public void ShowWaveMessage (string areaName, string levelName, int waveNumber, int maxWaves)
  {
    areaText.text = areaName;
    // In a draft dungeon the wave label shows the battle number counted from one, ignoring
    // waveNumber and maxWaves. Battle index 0 shows battle 1.
    if (BattleInitData.draftDungeon)
    {
      var battleIndex = Singleton<DraftDungeonManager>.Instance.GetBattleIndex() + 1;
      waveText.AssignText(string.Format(I2.Loc.ScriptLocalization.TXT_SCRIPTS_DraftDungeon_BattleNumber, GameUtil.FormatNumber(battleIndex)));
    }
    else
    {
      waveText.LocalizeAndAssignText("TXT_SCRIPTS_BattleUI_Wave", waveNumber, maxWaves);
    }

    area.SetSizeFromText();
    var rect = area.GetComponent<RectTransform>();
    // Offset by half the label's own width: a 200-wide area label moves to x = -100, and the wave
    // label below moves the same way to the positive side.
    rect.anchoredPosition = new Vector2(-rect.rect.width / 2, rect.anchoredPosition.y);

    wave.SetSizeFromText();
    rect = wave.GetComponent<RectTransform>();
    rect.anchoredPosition = new Vector2(rect.rect.width / 2, rect.anchoredPosition.y);

    sequence.Play();
  }

  public void ShowEventBanner (string eventID)
  {
    var invasionEvent = GSStaticData<GSInvasionEvent>.ByID(eventID);
    // An unknown event ID leaves the previous title and icon as they were. The area label is still
    // resized and the sequence still plays.
    if (invasionEvent != null)
    {
      eventText.LocalizeAndAssignText(invasionEvent.waveStartTitle);
      if (waveIcon != null)
      {
        // The icon container is shown only when the event has an image. Both the icon and its
        // container may be unassigned, so each is checked.
        if (!string.IsNullOrEmpty(invasionEvent.waveStartImage))
        {
          waveIcon.SetSprite(invasionEvent.waveStartImage);
          if (waveIconContainer != null)
          {
            waveIconContainer.SetActive(true);
          }
        }
        else
        {
          if (waveIconContainer != null)
          {
            waveIconContainer.SetActive(false);
          }
        }
      }
    }

    area.SetSizeFromText();
    var rect = area.GetComponent<RectTransform>();
    rect.anchoredPosition = new Vector2(-rect.rect.width / 2, rect.anchoredPosition.y);

    sequence.Play();
  }

  public void FightSoundEvent()
  {
    // The sound plays only when an audio manager instance exists.
    if (Singleton<AudioManager>.Instance != null)
    {
      Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_badge_fight");
    }
  }
}
