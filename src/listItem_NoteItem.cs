/*
 * A note icon in the battle UI that, when clicked, opens its invasion-event note through the
 * battle UI manager.
 */
using System;
using UnityEngine;

public class listItem_NoteItem : listItem_GenericItem
{
	private InvasionEvent m_InvasionEvent;

	private GSInvasionEventNotes m_Note;

	/// <summary>
	/// Loads the prefab from Resources, clones it and calls SetUp, so callers get a ready item.
	/// </summary>
	public static listItem_NoteItem Instantiate(GSInvasionEventNotes note, InvasionEvent invasionEvent)
	{
		listItem_NoteItem listItem_NoteItem = UnityEngine.Object.Instantiate<listItem_NoteItem>(Resources.Load<listItem_NoteItem>(ResourcePaths.LISTITEM_NOTE_ITEM_RESOURCES_PATH));
		listItem_NoteItem.SetUp(note, invasionEvent);
		return listItem_NoteItem;
	}

	public void SetUp(GSInvasionEventNotes note, InvasionEvent invasionEvent)
	{
		this.m_InvasionEvent = invasionEvent;
		this.m_Note = note;
		this.m_Img.SetSprite(invasionEvent.noteIcon, false);
	}

	public void Click()
	{
		BattleUIManager.Instance().OpenNote(this.m_Note, this.m_InvasionEvent);
	}
}
