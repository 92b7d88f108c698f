/*
 * Tracks the MimiItem rows of one list in display order and holds back data refreshes while the
 * list is hidden. AddUpdate queues the data and applies it at once only if Container is active in
 * the hierarchy, and OnEnable drains the queue on every enable after the first.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 米米容器：一个列表中显示的所有米米(与 User.cs 的 UserContainer 相对应)
/// </summary>
public class MimiContainer : MonoBehaviour
{
	public MimiType MimiType = MimiType.MiMi;
	public List<MimiItem> MimiItem = new List<MimiItem>();
	public Queue<MimiData> UpdateQueue = new Queue<MimiData>();

	// 米米的父物体(由 Init 传入，不由预制体赋值)
	public GameObject Container { get; private set; }

	bool first = true;

	public void Init (MimiType type, GameObject container)
	{
		MimiType = type;
		Container = container;
		MimiItem.Clear ();
		UpdateQueue.Clear ();
	}

	void OnEnable ()
	{
		if (first) {
			first = false;
			return;
		}
		TranUpdate ();
	}

	// 刷新排队中的米米数据
	void TranUpdate ()
	{
		while (UpdateQueue.Count > 0) {
			MimiData mData = UpdateQueue.Dequeue ();
			// Every live row with a matching ID is refreshed, so duplicates of the same mimi all
			// update; destroyed rows are skipped.
			foreach (MimiItem item in MimiItem.FindAll (o => o && o._MimiID == mData.ID)) {
				item.RefreshData (mData);
			}
		}
	}

	// 按显示顺序插入米米
	public void Insert (int index, MimiItem item)
	{
		// Out-of-range indexes append instead of throwing; e.g. index -1 or Count + 5 goes to the
		// end.
		if (index < 0 || index > MimiItem.Count) {
			index = MimiItem.Count;
		}
		MimiItem.Insert (index, item);
	}

	// 米米数据更新：容器显示时立即刷新，否则等到再次显示
	public void AddUpdate (MimiData mData)
	{
		UpdateQueue.Enqueue (mData);
		if (Container && Container.activeInHierarchy) {
			TranUpdate ();
		}
	}

	// 删除米米，其下方的米米上移
	public void AddDelete (MimiItem deleteItem)
	{
		int index = MimiItem.IndexOf (deleteItem);
		if (index == -1) {
			return;
		}
		// Rows below the removed one move up by its height plus a 20-unit gap: a 300-high row
		// shifts them by 320.
		int freashpos = deleteItem.MMUT.height + 20;//刷新的位置(+20)
		int itemCount = MimiItem.Count;
		for (int i = index + 1; i < itemCount; i++) {
			MimiItem[i].MMTransform.localPosition += new Vector3 (0, freashpos, 0);
		}
		MimiItem.RemoveAt (index);
		deleteItem.DestroyMimi ();
	}

	public void Clear (bool isDestroy)
	{
		if (isDestroy) {
			foreach (MimiItem item in MimiItem) {
				if (item) {
					item.DestroyMimi ();
				}
			}
		}
		MimiItem.Clear ();
		UpdateQueue.Clear ();
	}
}
