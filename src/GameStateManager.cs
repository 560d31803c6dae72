/// <summary>
/// Which part of the game is loaded; the scene transitions set it when they finish.
/// </summary>
public static class GameStateManager
{
    private static GameState s_State = GameState.None;

    public static GameState GetGameState()
    {
        return s_State;
    }

    public static void SetGameState(GameState state)
    {
        s_State = state;
    }

    public static void Reset()
    {
        s_State = GameState.None;
    }
}
