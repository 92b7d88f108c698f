/*
 * Drives the write-comment page. A caller sets it up either for a top-level comment on a dynamic
 * or for a reply to an existing comment. The input's change event toggles the submit button, and
 * submitting posts the text to the interactive server. Both modes share one set of target fields,
 * and the _CommentType set by the last SetWriteComment call decides which endpoint and fields are
 * used. When the post succeeds the page closes and, for comments, the dynamic's cached comment
 * count is increased and redrawn.
 */
using UnityEngine;
using System.Text;
using BestHTTP;

public class WriteCommentController : MonoBehaviour
{
    private string _TargetDynamicID = string.Empty;
    private string _TargetDynamicUserID = string.Empty;
    private string _TargetUID = string.Empty;
    private string _SourceCID = string.Empty;
    private string _TargetCID = string.Empty;
    private int _TargetMimiDataIndex;
    public UIInput _ContentInput;
    public UILabel _ContentLbl;
    public UIButton _SubmitBtn;
    private CommentType _CommentType;
    void Start()
    {
        EventDelegate.Add(_SubmitBtn.onClick, OnSubmitBtnClicked);
        EventDelegate.Add(_ContentInput.onChange, OnContentInputSubmit);
    }
    /// <summary>
    /// Sets comment mode. The index is kept so that the updated item can later be redrawn in the
    /// same slot.
    /// </summary>
    public void SetWriteComment(string dynamicUserID, string dynamicID,int mimiDataIndex)
    {
        _CommentType = CommentType.Comment;
        _ContentLbl.text = "写评论...";
        _TargetDynamicUserID = dynamicUserID;
        _TargetDynamicID = dynamicID;
        _TargetMimiDataIndex = mimiDataIndex;
        Reset();
    }
    /// <summary>
    /// Sets reply mode, and the placeholder shows the target name after the reply prefix.
    /// _TargetMimiDataIndex is left unchanged because only comments use it.
    /// </summary>
    public void SetWriteComment(string dynamicUID, string dynamicID, string targetUID, string sourceCID, string targetCID, string targetUName)
    {
        _CommentType = CommentType.Reply;
        StringBuilder replyContent = new StringBuilder("回复");
        replyContent.Append(targetUName);
        replyContent.Append(":");
        _ContentLbl.text = replyContent.ToString();
        _TargetDynamicUserID = dynamicUID;
        _TargetDynamicID = dynamicID;
        _TargetUID = targetUID;
        _SourceCID = sourceCID;
        _TargetCID = targetCID;
        Reset();
    }
    /// <summary>
    /// Clears the text and focuses the input. Submit stays disabled until the change handler sees
    /// non-blank text.
    /// </summary>
    private void Reset()
    {
        _SubmitBtn.enabled = false;
        _ContentInput.value = string.Empty;
        _ContentInput.isSelected = true;
    }

    private void OnSubmitBtnClicked()
    {
        // Text that is empty or only whitespace is ignored without contacting the server.
        if (string.IsNullOrEmpty(_ContentInput.value.Trim()))
            return;
        ShowSupervise._Instance.ShowCircleLoding(-1,Vector3.zero);
        HTTPRequest req = null;
        if (_CommentType == CommentType.Comment)
        {
            req = new HTTPRequest(new System.Uri(MMUtils._MPath.InteractivePath + "addComment"), HTTPMethods.Post, OnSendCommentFinshed);
            req.AddField("userId", User._User.Me.ID);
            req.AddField("tokenId", User._User.Me.ID);
            req.AddField("token", User._User.Token);
            req.AddField("friendId", _TargetDynamicUserID);
            req.AddField("dynamicId", _TargetDynamicID);
            // Emoji are stripped from the text that is sent, while the blank check above used the
            // raw value.
            req.AddField("content", MMUtils._MRegex.RemoveEmoji(_ContentInput.value));
            req.AddField("commentType", ((int)CommentType.Comment).ToString());
            req.Send();
        }
        else
        {
            req = new HTTPRequest(new System.Uri(MMUtils._MPath.InteractivePath + "saveReComment"), HTTPMethods.Post, OnSendCommentFinshed);
            req.AddField("dynamicId", _TargetDynamicID);
            req.AddField("tokenId", User._User.Me.ID);
            req.AddField("token", User._User.Token);
            req.AddField("replyId", _TargetUID);
            req.AddField("authorId", _TargetDynamicUserID);
            req.AddField("sourceId", _SourceCID);
            req.AddField("commentId", _TargetCID);
            req.AddField("content", MMUtils._MRegex.RemoveEmoji(_ContentInput.value));
            req.Send();
        }
        // Disabled right after sending so a second tap cannot post twice; the response handler
        // enables it again.
        _SubmitBtn.enabled = false;
    }
    private void OnContentInputSubmit()
    {
        _SubmitBtn.enabled = !string.IsNullOrEmpty(_ContentInput.value.Trim());
        // The button colour follows its enabled state: green when there is text, grey otherwise.
        _SubmitBtn.defaultColor = _SubmitBtn.enabled ? Globe.AppGreenColor : Globe.AppNGrayColor;
    }
    private void OnSendCommentFinshed(HTTPRequest req, HTTPResponse resp)
    {
        bool isSuccess = false;
        switch (req.State)
        {
            case HTTPRequestStates.Processing:
                break;
            case HTTPRequestStates.Finished:
                if (resp.IsSuccess)
                {
                    isSuccess = true;
                }
                break;
            case HTTPRequestStates.Error:
            case HTTPRequestStates.Aborted:
            case HTTPRequestStates.ConnectionTimedOut:
            case HTTPRequestStates.TimedOut:
                break;
        }
        // The loading indicator closes for every outcome, before success is checked.
        ShowSupervise._Instance.CloseCircleLoding();
        if (!isSuccess)
        {
            ShowSupervise._Instance.ShowTip(4);
        }
        else
        {
            MainManagerController.Page.RemovePageFromStack();
            if (_CommentType == CommentType.Comment)
            {
                // The count is stored as text, so it is parsed, increased and written back; for
                // example, "4" becomes "5". The dynamic must be present in Mimi._MimiData.
                MimiData mimiData = Mimi._MimiData.Find(o => o.ID == _TargetDynamicID);
                mimiData.ReViewCount = (int.Parse(mimiData.ReViewCount) + 1).ToString();
                Mimi._Mimi.OnRefreshMimi(mimiData, _TargetMimiDataIndex);
            }
        }
        // Enabled again whatever the result, even if the input is now empty.
        _SubmitBtn.enabled = true;
    }
}
