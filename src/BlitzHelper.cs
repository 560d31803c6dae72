/// <summary>
/// Session-wide state: the logged-in user, whether the start scene's one-time setup ran, and the
/// build's internal version.
/// </summary>
public static class BlitzHelper
{
    public static LocalUser currentUser;
    public static bool startSceneRan;
    public static string internalVersion;
}
