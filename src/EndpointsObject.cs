/// <summary>
/// The endpoint lookup's answer: where this build's servers are.
/// </summary>
public class EndpointsObject
{
    public string gameServer;
    public string assetBundleLocation;
    public string jsonLocation;
    public string enviroment;
    public string analyticsServer;
}
