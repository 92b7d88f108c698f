/*
 * Value record of one contestant's profile, measurements, vote total, rank and cover albums; as a
 * struct it is copied on assignment.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// 亚洲小姐参赛者信息
/// </summary>
public struct MissAsiaInfo
{
	//参赛记录id
	public string ID;
	//参赛者的密密用户id
	public string UserID;
	public string Name;
	public string Head;
	public string Area;
	public string Phone;
	public string Declaration;
	public string Bust;
	public string Waist;
	public string Hips;
	public string RegisterTime;
	public DateTime Birthday;
	public int Age;
	public int SumVotes;
	public int Rank;
	public List<CoverAlbum> CAlbum;
}
