/// <summary>
/// The bundle manager of the "menus" directory.
/// </summary>
public class MenusABM : ABM
{
    public const string DIRECTORY = "menus";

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
        return Create<MenusABM>(DIRECTORY, address);
    }
}
