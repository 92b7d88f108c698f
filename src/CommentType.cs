/// <summary>
/// 评论类型；数值即服务器的"commentType"
/// </summary>
public enum CommentType
{
	PRAISETYPE = 1,
	COMMENTSTYPE = 2,
	FOLLOW = 3,
	/// <summary>
	/// LikeType and Comment are aliases sharing the values 1 and 2.
	/// </summary>
	LikeType = PRAISETYPE,
	Comment = COMMENTSTYPE,
	Reply = 4
}
