using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Spawns text that floats up and fades out, then is destroyed. The scene's ScrollingText holds the
/// text template that copies are made from.
/// </summary>
public class ScrollingText : MonoBehaviour
{
    private static ScrollingText s_Instance;

    [SerializeField] private Text m_Template;
    [SerializeField] private float m_ScrollDistance = 150f;

    private void Awake()
    {
        s_Instance = this;
        m_Template.gameObject.SetActive(false);
    }

    public static void SpawnText(string text, Color color, int fontSize, float duration)
    {
        if (s_Instance == null)
        {
            Debug.LogWarning("ScrollingText.SpawnText() No ScrollingText in the scene for " + text);
            return;
        }
        Text template = s_Instance.m_Template;
        Text copy = Instantiate(template, template.transform.parent, false);
        copy.text = text;
        copy.color = color;
        copy.fontSize = fontSize;
        copy.gameObject.SetActive(true);
        Transform t = copy.transform;
        t.DOLocalMove(t.localPosition + Vector3.up * s_Instance.m_ScrollDistance, duration).SetEase(Ease.OutQuad);
        copy.DOColor(new Color(color.r, color.g, color.b, 0f), duration).SetEase(Ease.InQuad).OnComplete(() => Destroy(copy.gameObject));
    }
}
