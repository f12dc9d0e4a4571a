/*
 * Contract for a response filled from a string-keyed data dictionary and convertible to a struct
 * object.
 */
using System;
using System.Collections.Generic;

namespace Studio.Socket
{
    public interface ISResponse
    {
        void ParseDataResponse(Dictionary<String, System.Object> dataDic);
        System.Object ToStruct();
    }
}
