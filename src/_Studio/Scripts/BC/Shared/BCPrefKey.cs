/*
 * Holds the names of the stored preference keys for login, the Facebook token, the agreement and
 * other settings, so every reader and writer of a setting uses the same string.
 */
namespace Studio.BC
{
    public class BCPrefKey
    {
        public const string Login = "login";
        public const string LoginName = "login_name";
        public const string LoginPass = "login_pass";
        public const string LoginType = "login_type";
        public const string WpAutoLogin = "wp_autologin";
        public const string BsSynthesizeNote = "bsSynthNote";
        public const string BsSynthesizeLoaded = "bsSynthLoaded";
        public const string FBToken = "fbToken";
        public const string FBTokenExpiration = "fbTokenExpiration";
        public const string Facebook = "facebook";
        public const string LastLogin = "lastLogin";
        public const string condition_and_agreement = "condition_and_agreement";
    }
}
