/*
 * Carries what one AR session needs to start: the mimi or event to show, its package, its time
 * window and page callbacks.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// AR会话参数：要显示的米米或活动，以及所在页面的回调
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
	//其他按名称存放的参数：MimiType、UID、各*Handle回调、标志位
	public Dictionary<string, object> OParm;
}
