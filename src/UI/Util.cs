using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;

namespace UI
{
    /// <summary>
    /// Shared helpers that pick and set avatar, currency, trophy and shop item images.
    /// </summary>
    public class Util
    {
        /// <summary>
        /// Used when neither the avatar ID nor the given fallback is positive.
        /// </summary>
        public const int FALLBACK_AVATAR_ID = 86;

        /// <summary>
        /// The current user's strongest hero class stands in when no avatar is set.
        /// </summary>
        public static void SetPlayerAvatarSprite(SpriteSwapper image)
        {
            SetAvatarSprite(image, BlitzHelper.currentUser.Stats.avatarClassID, BlitzHelper.currentUser.Stats.strongestHeroClassID);
        }

        public static void SetAvatarSprite(SpriteSwapper image, int avatarClassID, int fallbackID = FALLBACK_AVATAR_ID)
        {
            if (image == null)
            {
                return;
            }

            // if the avatar ID isn't valid, fallback to the one we were passed in, or the final fallback ID.
            if (avatarClassID <= 0)
            {
                if (fallbackID > 0)
                {
                    avatarClassID = fallbackID;
                }
                else
                {
                    avatarClassID = FALLBACK_AVATAR_ID;
                }
            }

            GSCharacter charSO = GSCharacter.ByClassID(avatarClassID);
            // An unknown class ID leaves the image as it was.
            if (charSO != null)
            {
                image.SetSprite(charSO.image);
            }
        }


        /// <summary>
        /// Returns a sprite name. An unknown currency logs an error and returns null, so callers
        /// must handle null.
        /// </summary>
        public static string GetCurrencyIconPath(int currID)
        {
            if (currID == (int)Economy.CurrencyType.GOLD)
            {
                return "UI_Eco_Coin";
            }
            else
            if (currID == (int)Economy.CurrencyType.CROWNS)
            {
                return "UI_Eco_Crowns";
            }
            else
            if (currID == (int)Economy.CurrencyType.DAVE_COIN)
            {
                return "UI_Eco_DaveCoin";
            }

            Debug.LogError("[" + "listItem_GenericItem" + ".cs] trying to load an icon for an unknown currency: " + currID);
            return null;
        }

        public static string GetPVPTrophyIcon(bool tournament = false)
        {
            return tournament ? "Ico_RedTrophy01" : "Ico_Trophy02";
        }

        // useFrontImage tries the front image first. falls back on image if that fails.
        // In most cases we should call this with useFrontImage as false,
        // however there are cases where we want both the front and back of the item
        // (ie. BullPowerStart needs a front and back sprite to do the emblem animation
        // such that it appears to be on the character while the frame is on underneath it).
        public static void SetShopItemImage(SpriteSwapper itemAvatar, GSStoreItems so, bool useFrontImage = false, bool shopPreviewMenu = false)
        {
            string spriteName = useFrontImage && !Core.Str.IsEmpty(so.frontImage) ? so.frontImage : so.image;
            // Looks for a prefab named after the sprite plus "_Prefab". For example, "Ico_Sword"
            // becomes "Ico_Sword_Prefab".
            if (!Core.Str.IsEmpty(spriteName))
            {
                // Removes the instance from an earlier call so repeated calls do not stack
                // prefabs.
                Transform oldPrefabTransform = Core.Util.FindInTransformChildren(itemAvatar.transform, "ShopItemPrefab");
                if (oldPrefabTransform != null)
                {
                    Object.Destroy(oldPrefabTransform.gameObject);
                }

                // check if we have an asset that matches the sprite name + _Prefab
                string prefabName = Core.Str.Build(spriteName, "_Prefab");

                // if there's a prefab, instantiate it for the displayed image
                if (DMBundleUtil.AssetExists(prefabName))
                {
                    GameObject prefab = DMBundleUtil.LoadAsset<GameObject>(prefabName);
                    GameObject go = Object.Instantiate(prefab) as GameObject;
                    // This name is what the next call searches for to remove this instance.
                    go.name = "ShopItemPrefab";
                    go.transform.SetParent(itemAvatar.myImg.transform, false);
                    // DontRequireReceiver lets prefabs without a handler for the message go
                    // silently.
                    go.BroadcastMessage(shopPreviewMenu ? "ShopPreviewMenuMsg" : "ShopListMsg", SendMessageOptions.DontRequireReceiver);

                    // hide the displayed image since the prefab is covering it
                    itemAvatar.myImg.enabled = false;
                }
                else // otherwise just set the sprite to what we loaded initially
                {
                    // Re-enabled because an earlier call with a prefab may have hidden it.
                    itemAvatar.myImg.enabled = true;
                    itemAvatar.SetSprite(spriteName, true);
                }
            }

        }
        /// <summary>
        /// Only category 3 items give a sprite. Any other category, or missing attribute or
        /// character data, returns empty.
        /// </summary>
        public static string GetCharacterSpriteForItem(GSItem item)
        {
            if (item.category != (int)ItemCategory.Hero)     // aren't a Hero Unlock? no image to provide!
            {
                return Core.Str.EMPTY;
            }
            List<GSItemAttributes> attrs = GSItemAttributes.ByItemId(item.ID);
            if (attrs.Count == 0)       // something is wrong with our static data!
            {
                return Core.Str.EMPTY;
            }
            // The first attribute's val1 is taken as the character class ID.
            GSCharacter character = GSCharacter.ByClassID(attrs[0].val1);
            if (character == null)      // something is wrong with our static data!
            {
                return Core.Str.EMPTY;
            }
            return character.image;
        }

        /// <summary>
        /// Only gold and crowns map to a sprite. Every other case returns empty here, not null.
        /// </summary>
        public static string GetCurrencySpriteForItem(GSItem item)
        {
            if (item.category != (int)ItemCategory.Currency)     // aren't a currency item? no image to provide!
            {
                return Core.Str.EMPTY;
            }
            List<GSItemAttributes> attrs = GSItemAttributes.ByItemId(item.ID);
            if (attrs.Count == 0)       // something is wrong with our static data!
            {
                return Core.Str.EMPTY;
            }

            switch (attrs[0].val1)
            {
                case (int)Economy.CurrencyType.GOLD:
                    return "UI_Eco_Coin";

                case (int)Economy.CurrencyType.CROWNS:
                    return "UI_Eco_Crowns";

                default:
                    return Core.Str.EMPTY;
            }
        }


    } // util
} // UI
