using System;

/// <summary>
/// Parameters of creating a Mimi item in a list
/// </summary>
public class CMimiParameter
{
	public int mimiIndex;
	public int mimiItemIndex;
	public MimiType mimiType;
	public Action<string, string> deleteHandle;
	public Action<MimiItem> reviewHandle;
	public Action<MimiItem> forwardHandle;
	public Action<string> praiseHandle;
	public Action<string, MimiType, int> ReFreshPosHandle;
}
