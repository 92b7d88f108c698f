using System;
using System.Collections.Generic;

/// <summary>
/// Parameters of an AR session: the Mimi or activity it shows and the handles of its page
/// </summary>
public class ARMParameter
{
	public string MMID;
	public string Title;
	public string MMType;
	public string MeID;
	public string Address;
	public MiPackage MPack;
	public DateTime StartTime;
	public DateTime EndTime;
	//Other parameters by name: MimiType, UID, the *Handle callbacks, flags
	public Dictionary<string, object> OParm;
}
