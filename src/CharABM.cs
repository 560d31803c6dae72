/// <summary>
/// The bundle manager of the "chars" directory.
/// </summary>
public class CharABM : ABM
{
    public const string DIRECTORY = "chars";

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
        return Create<CharABM>(DIRECTORY, address);
    }
}
