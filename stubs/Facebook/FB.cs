// Stand-in for the Facebook SDK for Unity (Facebook.Unity): never logged in; a login request is answered as failed.
using System.Collections.Generic;

namespace Facebook.Unity
{
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public interface IResult
    {
        string Error { get; }
        bool Cancelled { get; }
    }

    public interface ILoginResult : IResult
    {
        AccessToken AccessToken { get; }
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; private set; }
        public string UserId { get; private set; }
    }

    public static class FB
    {
        sealed class LoginResult : ILoginResult
        {
            public string Error { get { return "Facebook is not available"; } }
            public bool Cancelled { get { return false; } }
            public AccessToken AccessToken { get { return null; } }
        }

        public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }
        // What the game last asked to be granted, kept in memory.
        public static List<string> RequestedPermissions { get; private set; }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            RequestedPermissions = permissions == null ? new List<string>() : new List<string>(permissions);
            if (callback != null) callback(new LoginResult());
        }
    }
}
