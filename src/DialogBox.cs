/*
 * A modal confirm or cancel box: Show sets the text, stores both callbacks and replays the
 * scale-in tween. Each button runs its callback, if one is set, before asking ShowSupervise to
 * close the box.
 */
using UnityEngine;

public class DialogBox : MonoBehaviour {

	public UILabel _TipText;

	public TweenScale _TweenS;

	private System.Action _ConfirmCallBack;

	private System.Action _CancelCallBack;

	public void Show(string tip,System.Action confirmCallback,System.Action cancelCallback){

        // Tips shorter than 10 characters are centered; longer tips keep the pivot the label
        // already has.
        if (tip.Length < 10)
        {
            _TipText.pivot = UIWidget.Pivot.Center;
        }

		_TipText.text = tip;

		_ConfirmCallBack = confirmCallback;

		_CancelCallBack = cancelCallback;

		_TweenS.ResetToBeginning ();

		_TweenS.PlayForward ();


	}

	public void OnConfirmBtnClicked(){

        // The callback runs before CloseDialogBox, so it can act while the box is still shown.
        if (_ConfirmCallBack != null)
        {
            _ConfirmCallBack();
        }

		ShowSupervise._Instance.CloseDialogBox ();

	}

	public void OnCancelBtnClicked(){

        if (_CancelCallBack != null)
        {
            _CancelCallBack();
        }

        ShowSupervise._Instance.CloseDialogBox();

	}
}
