/// <summary>
/// Addresses and options for this run. The server, bundle and json addresses come from the
/// endpoint lookup; the lookup and log addresses are set by whoever starts the game.
/// An empty address means that service is not contacted.
/// </summary>
public static class Settings
{
    public static string endpointsAddress;
    public static string elogAddress;
    public static string serverAddress;
    public static string assetBundleAddress;
    public static string jsonAddress;
    public static string enviroment;
    public static string language = "EN";
    public static bool loadCustomSettingsScene;
    /// <summary>Whether ServerManager encrypts its requests; whoever starts the game may turn it off.</summary>
    public static bool encryptRequests = true;
}
