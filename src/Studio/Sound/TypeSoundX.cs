/*
 * Two sound categories, with Music as the default value 0.
 */
namespace Studio.Sound
{
    public enum TypeSoundX
    {
        Music,
        Sound
    }
}
