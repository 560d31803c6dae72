using Newtonsoft.Json;

/// <summary>
/// A tooltip: header and info text (localized when the table is filled) and an image. Code also
/// builds tooltips of its own by setting the localized texts.
/// </summary>
[System.Serializable]
public class GSTooltip : GSStaticData<GSTooltip>
{
	public string headerText;
	public string infoText;
	public string image;

	[JsonIgnore] public string localizedHeaderText;
	[JsonIgnore] public string localizedInfoText;

	public override void PostRuntimeFill()
	{
		localizedHeaderText = LocUtil.Localize(headerText);
		localizedInfoText = LocUtil.Localize(infoText);
	}

	public static bool CanTooltipBeShown(string tooltipID)
	{
		return !string.IsNullOrEmpty(tooltipID) && IDExists(tooltipID);
	}
}
