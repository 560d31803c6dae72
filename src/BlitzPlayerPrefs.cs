using UnityEngine;

/// <summary>
/// PlayerPrefs kept apart per server environment: each key is stored under the current game
/// mode's name, so a dev account's user ID never logs into the live server.
/// </summary>
public static class BlitzPlayerPrefs
{
    public enum GameMode
    {
        Dev,
        Stable,
        RC,
        Release
    }

    private static GameMode s_GameMode = GameMode.Dev;

    public static void setupGameMode(GameMode mode)
    {
        s_GameMode = mode;
    }

    public static bool HasKey(string key)
    {
        return PlayerPrefs.HasKey(ModeKey(key));
    }

    public static int GetInt(string key, int defaultValue = 0)
    {
        return PlayerPrefs.GetInt(ModeKey(key), defaultValue);
    }

    public static void SetInt(string key, int value)
    {
        PlayerPrefs.SetInt(ModeKey(key), value);
    }

    public static string GetString(string key, string defaultValue = "")
    {
        return PlayerPrefs.GetString(ModeKey(key), defaultValue);
    }

    public static void SetString(string key, string value)
    {
        PlayerPrefs.SetString(ModeKey(key), value);
    }

    private static string ModeKey(string key)
    {
        return s_GameMode + "_" + key;
    }
}
