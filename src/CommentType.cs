/// <summary>
/// Kind of comment; the number is the server's "commentType"
/// </summary>
public enum CommentType
{
	PRAISETYPE = 1,
	COMMENTSTYPE = 2,
	FOLLOW = 3,
	LikeType = PRAISETYPE,
	Comment = COMMENTSTYPE,
	Reply = 4
}
