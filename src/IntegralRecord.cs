/*
 * Hosts three score record lists (all, obtained and used) behind a tab control. Selecting a tab
 * loads that list's first page only once. Reset clears all three lists and reinitialises the tabs.
 */
using UnityEngine;
using System;

public enum IntegralRecordType
{
	All,
	Obtain,
	Use
}

public class IntegralRecord : MonoBehaviour 
{
	public ToggleSupervise _ToggleS;

	public IntegralRecordUnit _Unit_All;
	public IntegralRecordUnit _Unit_Obtain;
	public IntegralRecordUnit _Unit_Use;

	private void Awake()
	{
		_ToggleS.OnSelected = On_TPanel_Selected;
	}

	/// <summary>
	/// 重置状态
	/// </summary>
	public void Reset()
	{
		_Unit_All.ResetData();
		_Unit_Obtain.ResetData();
		_Unit_Use.ResetData();
		
		_ToggleS.Init();
	}

	private void On_TPanel_Selected(string name)
	{
		// The tab name must exactly match an IntegralRecordType member name, or Enum.Parse throws.
		// A list that is already loaded returns early, so switching back to it does not fetch
		// again.
		IntegralRecordType types = (IntegralRecordType)(Enum.Parse(typeof(IntegralRecordType), name));
		
		switch(types)
		{
		case IntegralRecordType.All:
			if(_Unit_All.Inited == true)
			{
				return;
			}
			else
			{
				_Unit_All.On_GetData();
				break;
			}

		case IntegralRecordType.Obtain:
			if(_Unit_Obtain.Inited == true)
			{
				return;
			}
			else
			{
				_Unit_Obtain.On_GetData();
				break;
			}

		case IntegralRecordType.Use:
			if(_Unit_Use.Inited == true)
			{
				return;
			}
			else
			{
				_Unit_Use.On_GetData();
				break;
			}
		}
	}
}
