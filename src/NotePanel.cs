using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Battle panel that reads out an invasion event note: its title, text and picture, framed by the
/// event's note icon.
/// </summary>
public class NotePanel : MonoBehaviour
{
    [SerializeField] Text m_TxtTitle;
    [SerializeField] Text m_TxtBody;
    [SerializeField] SpriteSwapper m_Image;
    [SerializeField] SpriteSwapper m_NoteIcon;

    public void OpenNote(GSInvasionEventNotes note, InvasionEvent invasionEvent)
    {
        LocUtil.LocalizeAndAssignText(m_TxtTitle, note.title);
        LocUtil.LocalizeAndAssignText(m_TxtBody, note.text);
        m_Image.gameObject.SetActive(!string.IsNullOrEmpty(note.image));
        if (!string.IsNullOrEmpty(note.image))
            m_Image.SetSprite(note.image);
        if (invasionEvent != null)
            m_NoteIcon.SetSprite(invasionEvent.noteIcon, false);
        ZoopAnimation.StartZoop(gameObject, true);
    }

    public void Close()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.BACK);
        ZoopAnimation.StartZoop(gameObject, false);
    }
}
