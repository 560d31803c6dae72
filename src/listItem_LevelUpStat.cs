/*
 * Counts a stat up on a level-up screen. Setup stores the values and sets both labels to zero. The
 * Animate coroutine, which the caller starts, ramps both labels over the given duration, then
 * flashes them and plays a sound.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class listItem_LevelUpStat : MonoBehaviour {

    public Text amount;
    public Text increase;

    private float startAmount;
    private float endAmount;
    private bool percent;

    public void Setup(float startAmount, float endAmount, bool percent = false)
    {
        this.startAmount = startAmount;
        this.endAmount = endAmount;
        this.percent = percent;

        amount.text = "0" + (percent ? "%" : string.Empty);
        increase.text = "+0" + (percent ? "%" : string.Empty);
    }

    public IEnumerator Animate(float duration)
    {
        float start = Time.time;
        float change = endAmount - startAmount;

        while (Time.time - start < duration)
        {
            float progress = Mathf.Clamp01((Time.time - start) / duration);

            // Both labels start from zero. With start 100 and end 150, the total counts from 0 to
            // 150 while the increase counts from 0 to 50.
            float curAmount = Mathf.Lerp(0, endAmount, progress);
            float curIncrease = Mathf.Lerp(0, change, progress);

            amount.text = GameUtil.FormatNumber(Mathf.RoundToInt(curAmount)) + (percent ? "%" : string.Empty);
            increase.text = "+" + GameUtil.FormatNumber(Mathf.RoundToInt(curIncrease)) + (percent ? "%" : string.Empty);

            yield return null;
        }

        VillageEffects.Get().InstantiateUIEffect(VillageEffects.EffectType.FX_Magic_YellowFlash_Small, amount.rectTransform, new Vector2(-0.1f, 0), 5);
        VillageEffects.Get().InstantiateUIEffect(VillageEffects.EffectType.FX_Magic_YellowFlash_Small, increase.rectTransform, new Vector2(0, 0), 5);

        // Final values are written after the loop, so a zero duration or the last partial frame
        // still ends on the target numbers.
        amount.text = GameUtil.FormatNumber(Mathf.RoundToInt(endAmount)) + (percent ? "%" : string.Empty);
        increase.text = "+" + GameUtil.FormatNumber(Mathf.RoundToInt(change)) + (percent ? "%" : string.Empty);

        Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_text_overlay_01");
    }
}
