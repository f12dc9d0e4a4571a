// Inert stand-in for the game's Firebase Dynamic Links service: no links are received here, so the deep/ref links stay empty.
namespace Studio.BC
{
    public class FirebaseDynamicLinks
    {
        private static FirebaseDynamicLinks _api;
        public static FirebaseDynamicLinks Api
        {
            get
            {
                if (_api == null)
                {
                    _api = new FirebaseDynamicLinks();
                }
                return _api;
            }
        }

        public string deepLinkUrl = string.Empty;
        public string refLinkUrl = string.Empty;

        public void Init()
        {
        }

        public void UpdateDeepLink()
        {
        }

        public void UpdateRefLink()
        {
        }

        public void TrackingUserOS(string gameOS)
        {
        }
    }
}
