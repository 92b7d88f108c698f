using System;
using UnityEngine;
using BestHTTP;

/// <summary>
/// Sends like and unlike requests. Both calls share Finished, and each call overwrites it, so only
/// the latest callback receives results.
/// </summary>
public class Like
{
    private Action<int> Finished = null;

    public void ClickLike(string uid, string did, Action<int> finished = null)
    {
        Finished = finished;

        // Like and unlike send the same fields with an empty content. Only the endpoint differs.
        HTTPRequest request = new HTTPRequest(new Uri(MMUtils._MPath.InteractivePath + "addLikes"), HTTPMethods.Post, SendLikeFinished);
        request.AddField("userId", User._User.Me.ID);
        request.AddField("tokenId", User._User.Me.ID);
        request.AddField("token", User._User.Token);
        request.AddField("friendId", uid);
        request.AddField("dynamicId", did);
        request.AddField("content", "");
        request.AddField("commentType", ((int)CommentType.LikeType).ToString());
        request.Send();
    }
    public void CancelLike(string uid, string did, Action<int> finished = null)
    {
        Finished = finished;

        HTTPRequest request = new HTTPRequest(new Uri(MMUtils._MPath.InteractivePath + "delLike"), HTTPMethods.Post, SendLikeFinished);
        request.AddField("userId", User._User.Me.ID);
        request.AddField("tokenId", User._User.Me.ID);
        request.AddField("token", User._User.Token);
        request.AddField("friendId", uid);
        request.AddField("dynamicId", did);
        request.AddField("content", "");
        request.AddField("commentType", ((int)CommentType.LikeType).ToString());
        request.Send();
    }

    void SendLikeFinished(HTTPRequest request, HTTPResponse response)
    {
        // A Finished state reports 1 whatever the response status. Error, abort and timeout report
        // 0. Any other state reports nothing.
        switch (request.State)
        {
            // The request finished without any problem.
            case HTTPRequestStates.Finished:
                if (Finished != null) Finished(1);
                break;
            // The request finished with an unexpected error. The request's Exception property may contain more info about the error.
            case HTTPRequestStates.Error:
                if (Finished != null) Finished(0);
                break;

            // The request aborted, initiated by the user.
            case HTTPRequestStates.Aborted:
                if (Finished != null) Finished(0);
                break;

            // Connecting to the server is timed out
            case HTTPRequestStates.ConnectionTimedOut:
                if (Finished != null) Finished(0);
                break;

            // The request didn't finished in the given time.
            case HTTPRequestStates.TimedOut:
                if (Finished != null) Finished(0);
                break;
        }
    }
}
