/// <summary>
/// AR游戏；数值即活动内容的"smallClass"
/// </summary>
public enum GameType
{
	/// <summary>
	/// Values start at 1, so the default value 0 matches no game.
	/// </summary>
	CountDown_CarveImage = 1,
	CountDown_Video = 2,
	CountDown_Audio = 3,
	CountDown_Picture = 4,
	CountDown_Model = 5
}
