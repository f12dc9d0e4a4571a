/*
 * Contract for a request that converts itself to a string-keyed data dictionary or a struct
 * object.
 */
using System;
using System.Collections.Generic;

namespace Studio.Socket
{
    public interface ISRequest
    {
        Dictionary<String, System.Object> ToDataRequest();
        System.Object ToStruct();
    }
}
