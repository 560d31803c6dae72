/// <summary>
/// An invasion event: its wave banner, its story, the notes it leaves after battles and the texts
/// of its phases.
/// </summary>
[System.Serializable]
public class GSInvasionEvent : GSEvent<GSInvasionEvent>
{
	public string waveStartTitle;
	public string waveStartImage;
	public string noteIcon;
	public int storyId = -1;
	public string firstBattleNoteID;
	public string closeNoteID;
	public string toEasyNoteID;
	public string toHardNoteID;
	public string splitDifficultyNoteID;
	public string phaseTimerLoc;
	public string phaseCompleteTimerLoc;
	public string phaseActionButtonLoc;
}
