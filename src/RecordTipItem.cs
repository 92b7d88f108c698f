/*
 * Fills a month header row with the formatted month and the obtained and used totals, showing one
 * or both depending on the list's IntegralRecordType.
 */
using UnityEngine;
using System;
using System.Text;

public class RecordTipItem : MonoBehaviour 
{
	public UILabel _Lab_Time;
	public UILabel _Lab_Tip;
	
	public void SetData(string month, string getScore, string useScore, IntegralRecordType type)
	{
		_Lab_Time.text = MMUtils._MTime.Get_TimeToMonth(month);

		StringBuilder b = new StringBuilder ();
		switch(type)
		{
		case IntegralRecordType.All:
			// [RRGGBBAA] and [-] are NGUI colour tags, giving grey labels and pink values.
			b.Append("[8C8C8CFF]获取：[-]");
			b.Append("[FF89BBFF]");
			b.Append(getScore);
			b.Append("[-]  ");
			b.Append("[8C8C8CFF]使用：[-]");
			b.Append("[FF89BBFF]");
			// The minus sign is stripped so used points show as a magnitude; -30 becomes 30.
			b.Append(useScore.Replace("-", string.Empty));
			b.Append("[-]  ");
			break;
		case IntegralRecordType.Obtain:
			b.Append("[8C8C8CFF]获取：[-]");
			b.Append("[FF89BBFF]");
			b.Append(getScore);
			b.Append("[-]  ");
			break;
		case IntegralRecordType.Use:
			b.Append("[8C8C8CFF]使用：[-]");
			b.Append("[FF89BBFF]");
			b.Append(useScore.Replace("-", string.Empty));
			b.Append("[-]  ");
			break;
		}

		_Lab_Tip.text = b.ToString();
	}
}
