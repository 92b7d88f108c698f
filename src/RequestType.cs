/// <summary>
/// Kind of queued server request
/// </summary>
public enum RequestType
{
	CheckDynamicByID,
	UserInfo
}
