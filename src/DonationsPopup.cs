/*
 * Lists the player's hero tokens as rows cloned from a hidden template, with the bonus hero's
 * token moved to the front. Each row's button donates one token to the guild titan and, once the
 * server replies, shows the count left in the player's items. Init clears earlier rows, so it can
 * be called again.
 */
using System.Collections.Generic;
using ServerObjects;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Guild popup for donating hero tokens to the guild's titan: one row per hero token the player
/// holds, the bonus hero's first; each tap donates one token.
/// </summary>
public class DonationsPopup : MonoBehaviour
{
    [SerializeField] GameObject m_RowTemplate;
    [SerializeField] Transform m_RowParent;

    List<GameObject> m_Rows = new List<GameObject>();

    public void Init(DonationBonus bonus)
    {
        // Rows from an earlier Init are destroyed so reopening does not stack duplicates.
        foreach (GameObject row in m_Rows)
            Destroy(row);
        m_Rows.Clear();
        m_RowTemplate.SetActive(false);

        List<int> tokens = new List<int>();
        foreach (KeyValuePair<int, int> item in BlitzHelper.currentUser.items)
        {
            if (item.Value > 0 && GSCharacter.ByTokenID(item.Key) != null)
                tokens.Add(item.Key);
        }
        // Remove is false when the player holds no bonus token, so it is never added; e.g. tokens
        // [5, 9] with bonus 9 become [9, 5].
        if (bonus != null && tokens.Remove(bonus.itemID))
            tokens.Insert(0, bonus.itemID);

        foreach (int tokenID in tokens)
        {
            GameObject row = Instantiate(m_RowTemplate, m_RowParent);
            row.SetActive(true);
            GSCharacter hero = GSCharacter.ByTokenID(tokenID);
            row.GetComponentInChildren<SpriteSwapper>().SetSprite(hero.image);
            Text count = row.GetComponentInChildren<Text>();
            count.text = "x" + BlitzHelper.currentUser.items[tokenID];
            int id = tokenID;
            row.GetComponentInChildren<Button>().onClick.AddListener(() => Donate(id, count));
            m_Rows.Add(row);
        }
        ZoopAnimation.StartZoop(gameObject, true);
    }

    void Donate(int tokenID, Text count)
    {
        int held;
        // Taps once the count reaches zero send nothing.
        if (!BlitzHelper.currentUser.items.TryGetValue(tokenID, out held) || held <= 0)
            return;
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        ServerManager.Instance.SendMSG_DonateTokens(tokenID, 1, BlitzHelper.currentUser.guild.guildInfo.guildTitanID, resp =>
        {
            int left;
            // A token no longer in items leaves left at 0, shown as "x0".
            BlitzHelper.currentUser.items.TryGetValue(tokenID, out left);
            count.text = "x" + left;
        });
    }

    public void Close()
    {
        ZoopAnimation.StartZoop(gameObject, false);
    }
}
