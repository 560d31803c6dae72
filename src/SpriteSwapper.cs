using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sets its Image's sprite by name: through the sprite bundles (DMBundleUtil's index) or straight
/// from Resources. While the sprite bundles are unloaded (between scenes), bundle sprites wait and
/// are set once SetSpritesLoaded(true) is called.
/// </summary>
[RequireComponent(typeof(Image))]
public class SpriteSwapper : MonoBehaviour
{
    private static bool s_SpritesLoaded = true;
    private static readonly List<SpriteSwapper> s_Waiting = new List<SpriteSwapper>();

    private Image m_Image;
    private string m_WaitingSprite;

    public Image myImg
    {
        get
        {
            if (m_Image == null)
            {
                m_Image = GetComponent<Image>();
            }
            return m_Image;
        }
    }

    public static void SetSpritesLoaded(bool loaded)
    {
        s_SpritesLoaded = loaded;
        if (!loaded)
        {
            return;
        }
        foreach (SpriteSwapper swapper in s_Waiting.ToArray())
        {
            if (swapper != null && swapper.m_WaitingSprite != null)
            {
                swapper.SetSprite(swapper.m_WaitingSprite);
            }
        }
        s_Waiting.Clear();
    }

    /// <summary>
    /// With loadFromSpriteManager the name is looked up in the sprite bundles first, then in
    /// Resources; without it, it is a Resources path.
    /// </summary>
    public void SetSprite(string spriteName, bool loadFromSpriteManager = true)
    {
        m_WaitingSprite = null;
        if (loadFromSpriteManager && !s_SpritesLoaded)
        {
            m_WaitingSprite = spriteName;
            if (!s_Waiting.Contains(this))
            {
                s_Waiting.Add(this);
            }
            return;
        }
        myImg.sprite = LoadSprite(spriteName, loadFromSpriteManager);
    }

    private static Sprite LoadSprite(string spriteName, bool fromBundles)
    {
        if (string.IsNullOrEmpty(spriteName))
        {
            return null;
        }
        if (fromBundles && DMBundleUtil.AssetExists(spriteName))
        {
            return DMBundleUtil.LoadAsset<Sprite>(spriteName);
        }
        return Resources.Load<Sprite>(spriteName);
    }
}
