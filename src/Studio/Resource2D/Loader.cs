/*
 * Starts a web request for a URL on the shared coroutine runner and returns its LoaderItem at
 * once, so callers attach callbacks afterwards.
 */
namespace Studio.Resource2D
{
    public static class Loader
    {
        public static LoaderItem Post(string url)
        {
            LoaderItem item = new LoaderItem(url);
            SCoroutineRunner.Api.StartCoroutine(item.Load(new byte[0]));
            return item;
        }
    }
}
