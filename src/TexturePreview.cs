/*
 * Shows a texture as a full-view preview that scales up from zero, and hides it by scaling down
 * again. Show moves the parent to the given world position, offsets the texture by the parent's
 * negated local position, stretches it to the view size and tweens scale from 0 to 1. ClosePreview
 * tweens from 1 to 0 and registers OnTweenFinished, which releases the texture and closes the
 * preview.
 */
using UnityEngine;

/// <summary>
/// 查看头像大图
/// 
/// 动态变化脚本 = 座位 + 显示内容
/// </summary>
/// 
public class TexturePreview : MonoBehaviour {
	//---TweenScala 脚本
	public UITexture uitex;
	public TweenScale ts;


	public void Show(Texture tex,Vector3 pos){
		//移动位置，
		uitex.transform.parent.position = pos;//移动到全局位置
		uitex.transform.localPosition=-uitex.transform.parent.localPosition;//使tex内部坐标原点置于工作空间原点
		
		uitex.mainTexture = tex;
		Globe.SetUITexureStretch(uitex,MMUtils._MApp._ViewSize);//设置图片的拉伸。

		//TweenScala动作的from to必须现执行scala操作
		ts.ResetToBeginning();
		ts.from = Vector3.zero;
		ts.to = Vector3.one;
		// Removes the finish callback ClosePreview added, so opening does not trigger a close.
		ts.onFinished.Clear ();
		ts.PlayForward ();
	}

	public void ClosePreview(){
		ts.ResetToBeginning();
		ts.from = Vector3.one;
		ts.to = Vector3.zero;
		ts.AddOnFinished(OnTweenFinished);
		ts.PlayForward ();
		ShowSupervise._Instance.CloseCenterLoading ();
	}

	public void OnTweenFinished(){
		uitex.mainTexture = null;
		ShowSupervise._Instance.ClosePicturePreview();
	}
}
