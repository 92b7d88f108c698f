// Replacement for Mimi's backend server: the Miss Asia contest, enrolment, albums, votes and ranking (mimi/missasia/)
using System;
using System.Collections.Generic;
using System.Linq;

namespace MimiServer
{
	public partial class Backend
	{
		void AddMissAsiaRoutes ()
		{
			Route ("missasia/getMissasiaActivity", GetMissAsiaActivity);
			Route ("missasia/getMissasiaActivityInfo", GetMissAsiaActivityInfo);
			Route ("missasia/getMissasiaTop", GetMissAsiaTop);
			Route ("missasia/doEnroll", DoEnroll);
			Route ("missasia/doVotes", DoVotes);
			Route ("missasia/addAlbum", AddAlbum);
			Route ("missasia/deleteAlbum", DeleteAlbum);
		}

		/// <summary>Contestants by votes (earlier enrolment first on a tie).</summary>
		List<Contestant> Ranking ()
		{
			return Data.Contestants.OrderByDescending (c => Data.VotesOf (c.Id)).ThenBy (c => c.Id).ToList ();
		}

		Dictionary<string, object> ContestantJson (Contestant c)
		{
			return Obj ("id", c.Id.ToString (), "mimilId", c.UserId.ToString (), "name", c.Name, "birthday", c.Birthday, "head", c.Head, "region", c.Region,
				"phone", c.Phone, "declaration", c.Declaration, "bust", c.Bust, "waist", c.Waist, "hips", c.Hips,
				"sumVotes", Data.VotesOf (c.Id).ToString (), "missasiaRank", (Ranking ().IndexOf (c) + 1).ToString (), "registerTime", Date (c.RegisterTime),
				"albumList", Data.Albums.Where (a => a.ContestantId == c.Id).Select (a => (object)Obj ("id", a.Id.ToString (), "url", a.Url)).ToList ());
		}

		/// <summary>The votes a user has left today.</summary>
		int BallotsLeft (long voter)
		{
			return int.Parse (Data.Rule ("dailyBallots", "0")) - Data.Votes.Where (v => v.VoterId == voter && v.Date.Date == DateTime.Now.Date).Sum (v => v.Votes);
		}

		object GetMissAsiaActivity (Request req)
		{
			long me = req.Long ("mimilId");
			Contestant mine = Data.Contestants.FirstOrDefault (c => c.UserId == me);
			List<object> events = Data.MissAsiaEvents.Select (e => (object)Obj ("id", e ["id"], "icon", e ["icon"], "title", e ["title"],
				"updateTime", e ["updateTime"], "coverPic", e ["coverPic"])).ToList ();
			return Obj ("missasiaActivitys", events,
				"enrollInfo", mine == null ? Obj ("resultCode", "0", "resultObj", "") : Obj ("resultCode", "1", "resultObj", ContestantJson (mine)),
				"ballotSum", Math.Max (0, BallotsLeft (me)).ToString ());
		}

		object GetMissAsiaActivityInfo (Request req)
		{
			Dictionary<string, string> e = Data.MissAsiaEvents.FirstOrDefault (x => x ["id"] == req ["missasiaActivityId"]);
			if (e == null)
				return "null";
			Dictionary<string, object> d = new Dictionary<string, object> ();
			for (int i = 1; i <= 6; i++) {
				string url;
				d ["picture" + i] = e.TryGetValue ("picture" + i, out url) ? url : "0";
			}
			return d;
		}

		/// <summary>The ranking from position maxTop (1-based), or the contestants whose name holds the search text.</summary>
		object GetMissAsiaTop (Request req)
		{
			List<Contestant> ranked = Ranking ();
			string name = req ["name"];
			if (name != null)
				return ranked.Where (c => c.Name.Contains (name.Trim ())).Select (c => (object)ContestantJson (c)).ToList ();
			int from = Math.Max (1, (int)req.Long ("maxTop"));
			return ranked.Skip (from - 1).Take (Number (req, 5)).Select (c => (object)ContestantJson (c)).ToList ();
		}

		object DoEnroll (Request req)
		{
			User me = Data.Authorize (req ["tokenId"] ?? req ["mimilId"], req ["token"]);
			if (me == null || me.Id.ToString () != req ["mimilId"])
				return Obj ("resultCode", "1", "resultMsg", "请重新登录");
			if (string.IsNullOrEmpty (req ["name"]) || string.IsNullOrEmpty (req ["phone"]))
				return Obj ("resultCode", "2", "resultMsg", "请填写姓名和电话");
			Contestant c = Data.Contestants.FirstOrDefault (x => x.UserId == me.Id);
			if (c == null) {
				c = new Contestant { Id = Data.NewId (), UserId = me.Id, Head = me.Head, RegisterTime = DateTime.Now };
				Data.Contestants.Add (c);
			}
			c.Name = req ["name"];
			c.Phone = req ["phone"];
			c.Region = req ["region"] ?? "";
			c.Birthday = req ["birthday"] ?? "";
			c.Declaration = req ["declaration"] ?? "";
			c.Bust = req ["bust"] ?? "";
			c.Waist = req ["waist"] ?? "";
			c.Hips = req ["hips"] ?? "";
			if (!string.IsNullOrEmpty (req ["head"])) {
				c.Head = req ["head"];
				me.Head = req ["head"];
			}
			foreach (string url in (req ["albumList"] ?? "").Split (new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
				if (Data.Albums.Count (a => a.ContestantId == c.Id) < 3)
					Data.Albums.Add (new Album { Id = Data.NewId (), ContestantId = c.Id, Url = url.Trim (), Type = "1" });
			return Obj ("resultCode", "0", "resultMsg", "报名成功", "resultObj", new List<object> { ContestantJson (c) });
		}

		object DoVotes (Request req)
		{
			User voter = Data.FindUser (req ["mimilId"]);
			Contestant c = Data.Contestants.FirstOrDefault (x => x.Id == req.Long ("muid"));
			int votes = (int)req.Long ("votes");
			if (voter == null || c == null || votes <= 0)
				return Obj ("resultCode", "1", "resultMsg", "投票失败");
			if (BallotsLeft (voter.Id) < votes)
				return Obj ("resultCode", "2", "resultMsg", "今日票数不足");
			Data.Votes.Add (new Vote { Id = Data.NewId (), VoterId = voter.Id, ContestantId = c.Id, Votes = votes, Date = DateTime.Now });
			return Obj ("resultCode", "0", "resultMsg", "投票成功");
		}

		/// <summary>Adds a photo to a contestant's album (userId is the contestant record id), three at most.</summary>
		object AddAlbum (Request req)
		{
			User me = Data.Authorize (req ["tokenId"], req ["token"]);
			Contestant c = Data.Contestants.FirstOrDefault (x => x.Id == req.Long ("userId"));
			if (me == null || c == null || c.UserId != me.Id || string.IsNullOrEmpty (req ["url"]) || Data.Albums.Count (a => a.ContestantId == c.Id) >= 3)
				return "null";
			Album album = new Album { Id = Data.NewId (), ContestantId = c.Id, Url = req ["url"], Type = req ["albumType"] ?? "1" };
			Data.Albums.Add (album);
			return Obj ("aibumId", album.Id.ToString ());
		}

		object DeleteAlbum (Request req)
		{
			HashSet<string> ids = new HashSet<string> ((req ["albumId"] ?? "").Split (',').Select (s => s.Trim ()));
			int n = Data.Albums.RemoveAll (a => ids.Contains (a.Id.ToString ()));
			return Obj ("result", n > 0 ? "1" : "0");
		}
	}
}
