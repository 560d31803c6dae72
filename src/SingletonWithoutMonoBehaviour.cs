/// <summary>
/// One shared T for plain (non-scene) classes, made on first use.
/// </summary>
public class SingletonWithoutMonoBehaviour<T> where T : class, new()
{
    private static T s_Instance;

    public static T Instance
    {
        get
        {
            if (s_Instance == null)
            {
                s_Instance = new T();
            }
            return s_Instance;
        }
    }
}
