/*
 * Pairs a received command name with its SmartFox object payload.
 */
using UnityEngine;
using Studio;
using Sfs2X.Entities.Data;

public class ResponseData
{
	public string Cmd;
	public SFSObject Data;

	public ResponseData (string cmd, SFSObject data)
	{
		Cmd = cmd;
		Data = data;
	}


}
