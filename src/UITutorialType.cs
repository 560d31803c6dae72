/// <summary>
/// The tutorial role of a UI element that carries a UITutorialStateHandler.
/// </summary>
public enum UITutorialType
{
	UNSET,
	HeroMenu_SkillListItem
}
