/*
 * Game server entry parsed from a server-list dictionary, with lazily created battle and chat
 * connection objects. Parse fills the fields, passes the optional "battle_config" and
 * "chat_config" dictionaries on to those objects, and returns this so the call can be chained.
 */
using System.Collections.Generic;
using Studio;
using Studio.BC;

public class ServerData
{
	public string LastNickLogin;
	public string LastTimeLogin;
	public int Id;
	public string Code;
	public string Name;
	public EnumServerStatus Status;
	public EnumServerSignal Signal;
	public string Ip;
	public int Port;
	public string Zone;
	public string WebServiceUrl;
	private ExternalConnectionData _battleServer;
	private ExternalConnectionData _chatServer;
	public int PortWebGL;

	public ServerData()
	{
	}

	/// <summary>
	/// Created on first read, so callers get an empty connection object when no battle config has
	/// been parsed.
	/// </summary>
	public ExternalConnectionData BattleServer
	{
		get
		{
			if (_battleServer == null)
			{
				_battleServer = new ExternalConnectionData();
			}
			return _battleServer;
		}
	}

	public ExternalConnectionData ChatServer
	{
		get
		{
			if (this._chatServer == null)
			{
				this._chatServer = new ExternalConnectionData();
			}
			return this._chatServer;
		}
	}

	public ServerData Parse(Dictionary<string, object> data)
	{
		this.Id = Utils.Get<int>(data, "serverId", true);
		this.Code = Utils.Get<string>(data, "serverCode", true);
		this.Name = Utils.Get<string>(data, "serverName", true);
		this.Signal = (EnumServerSignal)Utils.Get<int>(data, "serverSignal", true);
		this.Status = (EnumServerStatus)Utils.Get<int>(data, "serverStatus", true);
		this.Ip = Utils.Get<string>(data, "serverIP", true);
		this.Zone = Utils.Get<string>(data, "serverZone", true);
		this.LastTimeLogin = Utils.Get<string>(data, "lastTimeLogin", true);
		this.LastNickLogin = Utils.Get<string>(data, "nick", true);
		this.Port = Utils.Get<int>(data, "serverPort", true);
		// Each connection is filled only when its config dictionary is present; otherwise it keeps
		// its earlier values or stays empty.
		Dictionary<string, object> dictionary = Utils.Get<Dictionary<string, object>>(data, "battle_config", true);
		if (dictionary != null)
		{
			this.BattleServer.Parse(dictionary);
		}
		Dictionary<string, object> dictionary2 = Utils.Get<Dictionary<string, object>>(data, "chat_config", true);
		if (dictionary2 != null)
		{
			this.ChatServer.ParseChatServer(dictionary2);
		}
		return this;
	}
}
