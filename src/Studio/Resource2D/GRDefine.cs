/*
 * Enumerations for resource loading: overall status, per-item status, content type, cache
 * placement and preload timing. Every member has an explicit integer value.
 */
namespace Studio.Resource2D
{
    public enum GRStatus
    {
        NOT_INIT = 0,
        LOAD_CONFIG = 1,
        LOAD_CONFIG_ERROR = 2,
        READY = 3,
        LOAD_RESOURCE = 4
    }

    public enum GRIStatus
    {
        Free = 0,
        Queue = 1,
        Loading = 2,
        Complete = 3,
        Error = 4,
        TempRam = 5
    }

    public enum GRType
    {
        Unknown = 0,
        Text = 1,
        Image = 2,
        Sound = 3,
        Bytes = 4
    }

    public enum GRCacheType
    {
        Disk = 0,
        RamPersistent = 1,
        None = 2,
        /// <summary>
        /// RamCache is 3 and None is 2, so the numeric order differs from the declaration order.
        /// </summary>
        RamCache = 3
    }

    public enum GRPreloadType
    {
        OnDemand = 0,
        Queue = 1,
        Preload = 2
    }
}
