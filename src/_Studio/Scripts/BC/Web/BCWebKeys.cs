/*
 * Constant command names and parameter keys shared by web service calls, so every request builder
 * uses identical strings.
 */
namespace Studio.BC
{
    public class WebKey
    {
        public const string register = "REGISTER";
        public const string login = "LOGIN";
        public const string ref_url = "ref_url";
        public const string deep_url = "deep_url";
        public const string gameOS = "gameOS";
        public const string message = "message";
        public const string LanguageKey = "language";
    }
}
