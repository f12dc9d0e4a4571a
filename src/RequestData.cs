/*
 * Bundles a command name with the parameter values to send alongside it.
 */
using UnityEngine;
using Studio;

public class RequestData
{
	public string Cmd;

	public object[] RequestParam;

	public RequestData (string command, params object[] keyValueHash)
	{
		Cmd = command;
		RequestParam = keyValueHash;
	}


}
