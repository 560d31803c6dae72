/// <summary>
/// Empty GameMenu subclass in the global namespace that adds no members of its own.
/// </summary>
public class menu_Mine : GameMenu
{
}
