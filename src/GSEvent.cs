/// <summary>
/// Base of the static event tables; the texts and images the event screens show.
/// </summary>
[System.Serializable]
public class GSEvent<T> : GSStaticData<T> where T : GSStaticData
{
	public string Title { get; set; }
	public string Desc { get; set; }
	public string MainBackgroundImage { get; set; }
	public string ActionButtonImage { get; set; }
	public string InfoTooltipID { get; set; }
	public string RulesTitleText { get; set; }
	public string RulesTooltipHeaderText { get; set; }
	public string RulesTooltipInfoText { get; set; }
}
