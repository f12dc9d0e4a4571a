/*
 * Shared socket event types: delegates for connection results, connection loss and extension
 * responses, the event kinds matching them, the WS or WSS choice, and a server-response handler
 * contract.
 */
using System;
using System.Collections.Generic;

namespace Studio.Socket
{
    public delegate void SConnectionDelegate(bool isSuccess);
    public delegate void SConnectionLostDelegate(string reason);
    public enum SEvent
    {
        CONNECTION,
        CONNECTION_LOST,
        EXTENSION_RESPONSE,
    }

    public delegate void SExtensionResponseDelegate(SBaseResponse evt);

    public enum WebSocketType
    {
        WS,
        WSS
    }

    public interface ISServerResponse
    {
        /// <summary>
        /// A handler gets the command name and response data, plus an onComplete callback that
        /// takes a result dictionary.
        /// </summary>
        void OnServerResponse(String cmd, Dictionary<String, System.Object> dataResponse, Action<Dictionary<String, System.Object>> onComplete);
    }
}
