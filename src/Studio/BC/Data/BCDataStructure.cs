/*
 * Connection endpoint for battle or chat servers. Parse and ParseChatServer read the same keys
 * into the same fields.
 */
using System.Collections.Generic;
using Studio;
using Studio.BC;

public class ExternalConnectionData
{
    public string Name;
    public string ip;
    public int port;
    public string zone;
    public int serverId;
    public string Room;

    public ExternalConnectionData()
    {
    }

    public ExternalConnectionData(Dictionary<string, object> data)
    {
        Parse(data);
    }

    public void Parse(Dictionary<string, object> data)
    {
        ip = Utils.Get<string>(data, "ip");
        port = Utils.Get<int>(data, "port");
        zone = Utils.Get<string>(data, "zone");
        // serverId is not read from the dictionary but from the account's current server at parse
        // time, so that server must be set before parsing.
        serverId = BCModel.Api.AccountInfo.CurrentServer.Id;
        Name = Utils.Get<string>(data, "name");
        Room = Utils.Get<string>(data, "room");
    }

    public void ParseChatServer(Dictionary<string, object> data)
    {
        ip = Utils.Get<string>(data, "ip");
        port = Utils.Get<int>(data, "port");
        zone = Utils.Get<string>(data, "zone");
        serverId = BCModel.Api.AccountInfo.CurrentServer.Id;
        Name = Utils.Get<string>(data, "name");
        Room = Utils.Get<string>(data, "room");
    }
}
