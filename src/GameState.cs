/// <summary>
/// The part of the game GameStateManager records as loaded; None until set.
/// </summary>
public enum GameState
{
    None,
    Village,
    Battle
}
