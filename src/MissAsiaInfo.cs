using System;
using System.Collections.Generic;

/// <summary>
/// A Miss Asia contestant
/// </summary>
public class MissAsiaInfo
{
	//Contestant record id
	public string ID;
	//Her Mimi user id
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
