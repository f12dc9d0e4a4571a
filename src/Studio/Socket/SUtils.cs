using System.Collections.Generic;

namespace Studio.Socket
{
    public static class SUtils
    {
        // a socket message carries lists of object
        public static List<object> ToListObject<T>(List<T> list)
        {
            // Null gives an empty list, never null.
            return list == null ? new List<object>() : list.ConvertAll(item => (object)item);
        }
    }
}
