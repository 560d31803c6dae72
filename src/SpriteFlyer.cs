/*
 * Spawns icons that travel to a UI target and then delete themselves. The public entry points only
 * choose a sprite source (a currency icon path, the stamina sprite name, the sprite already under
 * the target, or a hero's token image) and pass it to Create, which makes count separate objects
 * under parent. Each object's own SpriteFlyer runs Fly on its own DOTween sequence with a
 * staggered start.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sprites that fly from a start to a target and are then destroyed: currency and stamina icons
/// burst out around the start before flying in; a bought hero token flies straight in.
/// </summary>
public class SpriteFlyer : MonoBehaviour
{
    public enum FlyerAnimType
    {
        BurstAndFlyToPoint,
        HeroPieceBuyAnim
    }

    private const float BURST_RADIUS = 120f;
    private const float BURST_DURATION = 0.3f;
    private const float FLY_DURATION = 0.5f;
    /// <summary>
    /// Extra start delay per flyer: with count 5 the delays are 0, 0.05, 0.1, 0.15 and 0.2 s, so
    /// the last one lands 0.2 + 0.3 + 0.5 = 1.0 s after the call.
    /// </summary>
    private const float STAGGER = 0.05f;
    private const string STAMINA_SPRITE = "UI_Eco_Energy";

    public static void CreateFlyingCurrencySprite(FlyerAnimType animType, Transform parent, RectTransform target, int count, int currencyType)
    {
        Create(animType, parent, target, count, UI.Util.GetCurrencyIconPath(currencyType));
    }

    public static void CreateStaminaFlyingSprite(FlyerAnimType animType, Transform parent, RectTransform target, int count)
    {
        Create(animType, parent, target, count, STAMINA_SPRITE);
    }

    public static void CreateQuickLootStaminaFlyingSprite(FlyerAnimType animType, Transform parent, RectTransform target, int count)
    {
        // Searches inactive children too; when the target has no Image, both sprite and name are
        // null and the flyers end up with no sprite.
        Image icon = target.GetComponentInChildren<Image>(true);
        Create(animType, parent, target, count, null, icon != null ? icon.sprite : null);
    }

    public static void CreateFlyingHeroPiece(FlyerAnimType animType, Transform parent, RectTransform target, int count, GSCharacter character)
    {
        GSItem token = DB.ItemDB.GetItem(character.tokenItemID);
        Create(animType, parent, target, count, token != null ? token.img : character.image);
    }

    /// <summary>
    /// The sprite is loaded by name, or given when it is taken from the target's own icon.
    /// </summary>
    private static void Create(FlyerAnimType animType, Transform parent, RectTransform target, int count, string spriteName, Sprite sprite = null)
    {
        for (int i = 0; i < count; i++)
        {
            GameObject go = new GameObject("SpriteFlyer", typeof(RectTransform), typeof(Image), typeof(SpriteSwapper), typeof(SpriteFlyer));
            go.transform.SetParent(parent, false);
            if (sprite != null)
            {
                go.GetComponent<Image>().sprite = sprite;
            }
            else
            {
                go.GetComponent<SpriteSwapper>().SetSprite(spriteName);
            }
            go.GetComponent<SpriteFlyer>().Fly(animType, target, i * STAGGER);
        }
    }

    private void Fly(FlyerAnimType animType, RectTransform target, float delay)
    {
        Sequence flight = DOTween.Sequence();
        flight.AppendInterval(delay);
        if (animType == FlyerAnimType.BurstAndFlyToPoint)
        {
            float angle = Random.Range(0f, Mathf.PI * 2f);
            // The radius is uniform in 0 to 120, so burst points gather toward the centre; for
            // example, angle π/2 and radius 100 give an offset of (0, 100).
            float radius = Random.Range(0f, BURST_RADIUS);
            Vector3 burst = new Vector3((float)System.Math.Cos(angle) * radius, (float)System.Math.Sin(angle) * radius, 0f);
            flight.Append(transform.DOLocalMove(transform.localPosition + burst, BURST_DURATION).SetEase(Ease.OutCubic));
        }
        else
        {
            flight.Append(transform.DOPunchScale(Vector3.one * 0.3f, BURST_DURATION, 10, 1f));
        }
        // The target's world position is read when the sequence is built, so a target that moves
        // afterwards is not followed.
        flight.Append(transform.DOMove(target.position, FLY_DURATION).SetEase(Ease.InCubic));
        flight.OnComplete(() => Destroy(gameObject));
    }
}
