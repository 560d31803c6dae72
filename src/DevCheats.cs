/// <summary>
/// Developer switches; all off in a normal run.
/// </summary>
public static class DevCheats
{
    public static int devFriendBoost;
    public static bool devFriendlyHeroes;
    public static bool ignoreSocialLinks;
}
