/*
 * Wraps a decoded socket reply: ParseDataResponse stores the dictionary as given, and ToStruct
 * returns that same dictionary. Command is set separately.
 */
using System;
using System.Collections.Generic;

namespace Studio.Socket
{
    public class SBaseResponse : ISResponse
    {
        public short Command;
        public Dictionary<String, System.Object> Data;

        public void ParseDataResponse(Dictionary<String, System.Object> dataDic)
        {
            Data = dataDic;
        }

        public System.Object ToStruct()
        {
            return Data;
        }
    }
}
