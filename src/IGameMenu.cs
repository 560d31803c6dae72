/// <summary>
/// A menu that sits in the village menu stack; the top of the stack sets the top bar layout.
/// </summary>
public interface IGameMenu
{
    void ChangeTopConfig();
}
