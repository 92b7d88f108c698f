/// <summary>
/// AR games; the number is the activity content's "smallClass"
/// </summary>
public enum GameType
{
	CountDown_CarveImage = 1,
	CountDown_Video = 2,
	CountDown_Audio = 3,
	CountDown_Picture = 4,
	CountDown_Model = 5
}
