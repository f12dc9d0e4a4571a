/*
 * Lists the asset kinds a loader can handle, ending with Unknown.
 */
namespace Studio.Resource2D
{
    public enum LoaderType
    {
        Text,
        Texture2D,
        AudioClip,
        AssetBundle,
        MovieTexture,
        Binary,
        Unknown
    }
}
