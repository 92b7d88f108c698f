// Replacement for Mimi's backend server: points, daily sign-in, tasks, score records, the goods mall and exchanges (mimi/score/, mimi/duiba/)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace MimiServer
{
	public partial class Backend
	{
		void AddScoreRoutes ()
		{
			Route ("score/doSign", DoSign);
			Route ("score/queryTask", QueryTask);
			Route ("score/addScore", AddScore);
			Route ("score/queryUserSumScore", QueryUserSumScore);
			Route ("score/getQueryScoreRecordMouthByUserid", ScoreRecords);
			Route ("score/getGoodsArea", GetGoodsArea);
			Route ("score/getGoodsOfGoodsAreaByGoodsAreaId", req => Data.Goods.Where (g => g ["gaid"] == req ["goodsAreaId"]).ToList ());
			Route ("score/getGoodsStateByGidAndUid", GetGoodsState);
			Route ("score/doExchange", DoExchange);
			Route ("duiba/loginUrl", DuibaLoginUrl);
		}

		/// <summary>Writes an earned-points record, cut to what is left of the daily limit; null when nothing is left (unless always).</summary>
		ScoreRecord Award (User u, double points, string taskId, string info, string icon, string taskType, string obj, bool always = false)
		{
			double limit = double.Parse (Data.Rule ("dailyScoreLimit", "1000000"), CultureInfo.InvariantCulture);
			points = Math.Max (0, Math.Min (points, limit - Data.DayScoreOf (u.Id)));
			if (points <= 0 && !always)
				return null;
			ScoreRecord r = new ScoreRecord { Id = Data.NewId (), UserId = u.Id, Score = points, TaskId = taskId, Info = info, Icon = icon,
				TaskType = taskType, Obj = obj, Date = DateTime.Now };
			Data.ScoreRecords.Add (r);
			return r;
		}

		/// <summary>Whether the user earned the task's points on that day (an exchange record, spent points, is not the task).</summary>
		bool Earned (User u, Dictionary<string, string> task, DateTime day)
		{
			return Data.ScoreRecords.Any (r => r.UserId == u.Id && r.Type == "0" && r.TaskId == task ["tid"] && r.Obj == task ["tobj"] && r.Date.Date == day);
		}

		/// <summary>Awards the task whose tobj is given, once a day; null when unknown or already done today.</summary>
		ScoreRecord DoTask (User u, string tobj, double bonus = 0)
		{
			Dictionary<string, string> task = Data.Tasks.FirstOrDefault (t => t ["tobj"] == tobj);
			if (task == null || Earned (u, task, DateTime.Now.Date))
				return null;
			return Award (u, double.Parse (task ["tscore"], CultureInfo.InvariantCulture) + bonus, task ["tid"], task ["tname"], task ["ticon"],
				task ["ttype"], task ["tobj"], tobj == "1");
		}

		Dictionary<string, object> SumScore (User u)
		{
			return Obj ("scoreSum", Num (Data.ScoreOf (u.Id)), "scoreDaySum", Num (Data.DayScoreOf (u.Id)));
		}

		/// <summary>Daily sign-in (the task with tobj "1"), with the consecutive-day bonus when signed yesterday.</summary>
		object DoSign (Request req, User me)
		{
			Dictionary<string, string> task = Data.Tasks.FirstOrDefault (t => t ["tobj"] == "1");
			bool yesterday = task != null && Earned (me, task, DateTime.Now.Date.AddDays (-1));
			ScoreRecord rec = DoTask (me, "1", yesterday ? double.Parse (Data.Rule ("continuAttendScore", "0"), CultureInfo.InvariantCulture) : 0);
			if (rec == null)
				return Obj ("resultCode", "1", "resultMsg", "今天已经签到过了");
			return Obj ("resultCode", "0", "resultMsg", Num (rec.Score), "resultObj", SumScore (me));
		}

		object QueryTask (Request req)
		{
			return Obj ("taskList", Data.Tasks.Where (t => t ["ttype"] == req ["taskType"]).ToList ());
		}

		object AddScore (Request req, User me)
		{
			ScoreRecord r = DoTask (me, req ["type"] ?? "");
			return Obj ("result", r != null ? "1" : "0");
		}

		object QueryUserSumScore (Request req, User me)
		{
			// ranking: place among the users who have points ("null" before any); isSign: signed in today
			double mine = Data.ScoreOf (me.Id);
			string ranking = Data.ScoreRecords.Any (r => r.UserId == me.Id) ? (1 + Data.ScoreRecords.Select (r => r.UserId).Distinct ().Count (u => Data.ScoreOf (u) > mine)).ToString () : "null";
			bool signed = Data.ScoreRecords.Any (r => r.UserId == me.Id && r.Obj == "1" && r.Type == "0" && r.Date.Date == DateTime.Now.Date);
			return Obj ("userScore", SumScore (me), "dailyScoreLimit", Data.Rule ("dailyScoreLimit", "0"), "continuAttendScore", Data.Rule ("continuAttendScore", "0"),
				"ranking", ranking, "isSign", signed ? "1" : "0");
		}

		/// <summary>A user's score records, newest first, paged by srid; each row carries its month's totals.</summary>
		object ScoreRecords (Request req, User me)
		{
			string optype = req ["optype"] ?? "";
			IEnumerable<ScoreRecord> mine = Data.ScoreRecords.Where (r => r.UserId == me.Id);
			List<object> rows = new List<object> ();
			foreach (ScoreRecord r in Page (mine.Where (r => optype == "" || r.Type == optype), r => r.Id, false, req.Long ("minId"), Number (req, 10))) {
				IEnumerable<ScoreRecord> month = mine.Where (x => x.Date.Year == r.Date.Year && x.Date.Month == r.Date.Month);
				rows.Add (Obj ("mouth", r.Date.ToString ("yyyy-MM-01", CultureInfo.InvariantCulture),
					"getScore", Num (month.Where (x => x.Type == "0").Sum (x => x.Score)), "useScore", Num (month.Where (x => x.Type == "1").Sum (x => x.Score)),
					"srTaskId", r.TaskId, "srinfo", r.Info, "srdate", Date (r.Date), "srScore", (r.Score >= 0 ? "+" : "") + Num (r.Score),
					"sricon", r.Icon, "srtype", r.TaskType, "srobj", r.Obj, "srid", r.Id.ToString ()));
			}
			return rows;
		}

		object GetGoodsArea (Request req)
		{
			return Obj ("goodsArea", Data.GoodsAreas.Where (a => a ["gaid"] != Data.SpecialGoodsAreaId).ToList (),
				"specialGoodsArea", Data.GoodsAreas.Where (a => a ["gaid"] == Data.SpecialGoodsAreaId).ToList (),
				"SpecialZone", Data.Goods.Where (g => g ["gaid"] == Data.SpecialGoodsAreaId).ToList ());
		}

		/// <summary>How many more times a user may exchange a goods item.</summary>
		int TimesLeft (Dictionary<string, string> goods, User u)
		{
			return int.Parse (goods ["limit"]) - Data.Exchanges.Count (e => e.UserId == u.Id && e.GoodsId == goods ["gid"]);
		}

		object GetGoodsState (Request req, User me)
		{
			Dictionary<string, string> goods = Data.Goods.FirstOrDefault (g => g ["gid"] == req ["goodsId"]);
			return goods == null ? "null" : (object)Obj ("goodsConvertibilityTimes", TimesLeft (goods, me).ToString ());
		}

		object DoExchange (Request req, User me)
		{
			Dictionary<string, string> goods = Data.Goods.FirstOrDefault (g => g ["gid"] == req ["srTaskId"]);
			if (goods == null)
				return Obj ("resultCode", "1", "resultMsg", "商品不存在");
			double cost = -double.Parse (goods ["gscore"], CultureInfo.InvariantCulture);
			DateTime now = DateTime.Now;
			if (now < DateTime.Parse (goods ["goodsBeginTime"], CultureInfo.InvariantCulture) || now > DateTime.Parse (goods ["goodsEndTime"], CultureInfo.InvariantCulture))
				return Obj ("resultCode", "2", "resultMsg", "不在兑换时间内");
			if (TimesLeft (goods, me) <= 0)
				return Obj ("resultCode", "3", "resultMsg", "已达到兑换次数");
			if (Data.ScoreOf (me.Id) < cost)
				return Obj ("resultCode", "4", "resultMsg", "积分不足");
			bool entity = goods ["goodsIsEntity"] == "1";
			if (entity && (string.IsNullOrEmpty (req ["ousername"]) || string.IsNullOrEmpty (req ["ophone"]) || string.IsNullOrEmpty (req ["oaddress"])))
				return Obj ("resultCode", "5", "resultMsg", "请填写收货地址");
			Data.ScoreRecords.Add (new ScoreRecord { Id = Data.NewId (), UserId = me.Id, Score = -cost, Type = "1", TaskId = goods ["gid"],
				Info = "兑换 " + goods ["gname"], Icon = goods ["gicon"], Obj = goods ["gid"], Date = now });
			Exchange e = new Exchange { Id = Data.NewId (), UserId = me.Id, GoodsId = goods ["gid"], Score = goods ["gscore"], Date = now };
			if (entity) {
				e.UserName = req ["ousername"];
				e.Phone = req ["ophone"];
				e.Postcode = req ["ocode"] ?? "";
				e.City = req ["ocity"] ?? "";
				e.Address = req ["oaddress"];
			}
			Data.Exchanges.Add (e);
			return Obj ("resultCode", "0", "resultMsg", "兑换成功", "resultObj", Obj ("goodsConvertibilityTimes", TimesLeft (goods, me).ToString ()));
		}

		/// <summary>Duiba's auto-login URL: uid, credits, appKey, timestamp and the md5 sign of the values sorted by name with appSecret.</summary>
		object DuibaLoginUrl (Request req, User me)
		{
			SortedDictionary<string, string> p = new SortedDictionary<string, string> (StringComparer.Ordinal) {
				{ "uid", me.Id.ToString () }, { "credits", Num (Data.ScoreOf (me.Id)) }, { "appKey", Data.Duiba ["appKey"] },
				{ "timestamp", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds ().ToString () }, { "appSecret", Data.Duiba ["appSecret"] } };
			string sign = Convert.ToHexString (MD5.HashData (Encoding.UTF8.GetBytes (string.Concat (p.Values)))).ToLowerInvariant ();
			p.Remove ("appSecret");
			string query = string.Join ("&", p.Select (kv => kv.Key + "=" + Uri.EscapeDataString (kv.Value)));
			return Obj ("loginUrl", Data.Duiba ["url"] + "?" + query + "&sign=" + sign);
		}
	}
}
