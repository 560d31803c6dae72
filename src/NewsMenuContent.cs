/*
 * Base for news panels. Initialize shows the panel with an item's title, body and main image, and
 * marks the item read if it wasn't already. A null item leaves the panel as it is.
 */
using ServerObjects;
using UnityEngine;
using UnityEngine.UI;

public abstract class NewsMenuContent : MonoBehaviour
{
    [SerializeField]
    private Image m_Background = null;
    [SerializeField]
    private Text m_TitleText = null;
    [SerializeField]
    private Text m_BodyText = null;

    public virtual void Initialize(News content)
    {
        if (content == null)
        {
            return;
        }

        gameObject.SetActive(true);

        m_TitleText.text = content.title;
        m_BodyText.text = content.mainText;

        LoadSprite(m_Background, content.mainImage);

        if (content.isRead == false)
            NewsManager.MarkNewsRead(content.id);
    }

    protected void LoadSprite(Image image, string path)
    {
        // The image keeps its current sprite when the path is empty or no sprite comes back.
        if (string.IsNullOrEmpty(path) == false)
        {
            Sprite sprite = Singleton<NewsManager>.Instance.GetSprite(path);
            if (sprite != null)
            {
                image.sprite = sprite;
            }
        }
    }
}
