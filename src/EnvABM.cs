/// <summary>
/// The bundle manager of the "env" directory.
/// </summary>
public class EnvABM : ABM
{
    public const string DIRECTORY = "env";

    public static bool Exists()
    {
        return ABMs.Exists(DIRECTORY);
    }

    public static ABM Get()
    {
        return ABMs.Get(DIRECTORY);
    }

    public static ABM Create(string address)
    {
        return Create<EnvABM>(DIRECTORY, address);
    }
}
