// Replacement for Mimi's backend server: comments, replies, likes and the news lists of a post (mimi/comment/)
using System;
using System.Collections.Generic;
using System.Linq;

namespace MimiServer
{
	public partial class Backend
	{
		void AddCommentRoutes ()
		{
			Route ("comment/addComment", AddComment);
			Route ("comment/saveReComment", SaveReComment);
			Route ("comment/addLikes", AddLike);
			Route ("comment/delLike", DelLike);
			Route ("comment/refreshComment", req => News (req, "2"));
			Route ("comment/refreshLike", req => News (req, "1"));
			Route ("comment/refreshForward", req => News (req, "3"));
		}

		object AddComment (Request req, User me)
		{
			Post p = Data.FindPost (req.Long ("dynamicId"));
			if (p == null)
				return Obj ("result", "0");
			Comment c = new Comment { Id = Data.NewId (), PostId = p.Id, UserId = me.Id, Content = req ["content"] ?? "", CreateTime = DateTime.Now };
			Data.Comments.Add (c);
			return Obj ("result", "1", "commentId", c.Id.ToString ());
		}

		object SaveReComment (Request req, User me)
		{
			Post p = Data.FindPost (req.Long ("dynamicId"));
			if (p == null)
				return Obj ("result", "0");
			Comment c = new Comment { Id = Data.NewId (), PostId = p.Id, UserId = me.Id, ReplyId = req.Long ("replyId"), ReplyTo = req.Long ("commentId"),
				Content = req ["content"] ?? "", CreateTime = DateTime.Now };
			Data.Comments.Add (c);
			return Obj ("result", "1", "commentId", c.Id.ToString ());
		}

		object AddLike (Request req, User me)
		{
			Post p = Data.FindPost (req.Long ("dynamicId"));
			if (p == null)
				return Obj ("result", "0");
			if (!Data.Likes.Any (l => l.PostId == p.Id && l.UserId == me.Id))
				Data.Likes.Add (new Like { Id = Data.NewId (), PostId = p.Id, UserId = me.Id, CreateTime = DateTime.Now });
			return Obj ("result", "1");
		}

		object DelLike (Request req, User me)
		{
			long id = req.Long ("dynamicId");
			Data.Likes.RemoveAll (l => l.PostId == id && l.UserId == me.Id);
			return Obj ("result", "1");
		}

		/// <summary>A post's comments ("2"), likes ("1") or forwards ("3"), newest first, paged by commentId.</summary>
		object News (Request req, string type)
		{
			long postId = req.Long ("dynamicId"), minId = req.Long ("minId");
			IEnumerable<Tuple<long, long, DateTime, string>> rows; // id, user, time, content
			if (type == "2")
				rows = Data.Comments.Where (c => c.PostId == postId).Select (c => Tuple.Create (c.Id, c.UserId, c.CreateTime, c.Content));
			else if (type == "1")
				rows = Data.Likes.Where (l => l.PostId == postId).Select (l => Tuple.Create (l.Id, l.UserId, l.CreateTime, ""));
			else
				rows = Data.Posts.Where (f => f.ForwardId == postId && !f.Deleted).Select (f => Tuple.Create (f.Id, f.UserId, f.CreateTime, f.Title));
			List<object> list = new List<object> ();
			foreach (var r in Page (rows, r => r.Item1, false, minId, Number (req, 10))) {
				User u = Data.FindUser (r.Item2);
				list.Add (Obj ("type", type, "commentId", r.Item1.ToString (), "userId", r.Item2.ToString (), "createtime", Date (r.Item3), "content", r.Item4,
					"sex", u != null ? u.Sex : "1", "nickname", u != null ? u.Nickname : "", "head", u != null ? u.Head : "0"));
			}
			return list;
		}
	}
}
