/// <summary>
/// Kind of points task; the name is a button name, the number the server's "taskType"
/// </summary>
public enum TasksType
{
	Daily = 1,
	Advanced = 2
}
