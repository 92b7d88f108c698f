/*
 * Positions of a mimi entry within a list, plus callbacks for delete, review, forward, praise and
 * position refresh.
 */
using System;

/// <summary>
/// 在列表中创建米米条目的参数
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
