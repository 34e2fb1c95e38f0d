/*
 * Extension helpers that fall back to a guest identity: a null current user or null UserInfo gives
 * the name "GUEST", and a missing display name gives the guest text from RS.
 */
namespace ElbeBex.Core
{
    public static class AuthServiceHelper
    {
        public static string GetUserName(this IAuthService src)
        {
            return src.CurrentUser?.UserName ?? "GUEST";
        }

        public static string GetUserName(this UserInfo src)
        {
            return src?.UserName ?? "GUEST";
        }

        public static string GetDisplayName(this UserInfo src)
        {
            return src?.DisplayName ?? RS.AuthServiceHelper_GetDisplayName_Guest;
        }
    }
}
