// Replacement for Mimi's backend server: activities, adverts, bulletins, participation, the model library, common settings and versions
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace MimiServer
{
	public partial class Backend
	{
		void AddActivityRoutes ()
		{
			Route ("activity/queryActivity", QueryActivity);
			Route ("activity/queryActivityContent", QueryActivityContent);
			Route ("activity/queryActivityAdvert", QueryActivityAdvert);
			Route ("activity/showBulletin", req => Data.Bulletins);
			Route ("partakeRecord/savePartake", SavePartake);
			Route ("html/page/model/queryTypes", req => Data.ModelTypes.Where (t => t ["types"] == req ["types"]).ToList ());
			Route ("html/page/model/queryByTypeModel", QueryByTypeModel);
			Route ("html/page/model/queryModelsById", QueryModelsById);
			Route ("common/getCommon", GetCommon);
			Route ("version/getVersion", req => GetVersion (req, "getVersion"));
			Route ("version/getVersion2", req => GetVersion (req, "getVersion2"));
		}

		object QueryActivity (Request req)
		{
			int number = Number (req, 10), page = Math.Max (1, (int)req.Long ("page"));
			return Data.Activities.Skip ((page - 1) * number).Take (number).ToList ();
		}

		object QueryActivityContent (Request req)
		{
			Dictionary<string, string> a = Data.Activities.FirstOrDefault (x => x ["id"] == req ["id"]);
			if (a == null)
				return "null";
			Dictionary<string, object> d = a.ToDictionary (kv => kv.Key, kv => (object)kv.Value);
			d ["activityContentList"] = Data.ActivityContents.Where (c => c ["relationId"] == a ["id"]).ToList ();
			return new List<object> { d };
		}

		object QueryActivityAdvert (Request req)
		{
			List<Dictionary<string, string>> ads = Data.Adverts.Where (x => x ["type"] == req ["type"]).Take (Number (req, 5)).ToList ();
			return ads.Count == 0 ? "null" : (object)ads;
		}

		/// <summary>Counts a user once per activity and awards the activity's score.</summary>
		object SavePartake (Request req)
		{
			Dictionary<string, string> a = Data.Activities.FirstOrDefault (x => x ["id"] == req ["relationId"]);
			User u = Data.FindUser (req ["userId"]);
			if (a == null || u == null)
				return Obj ("result", "0");
			if (Data.Partakes.Any (p => p.UserId == u.Id && p.ActivityId == a ["id"]))
				return Obj ("result", "1");
			Data.Partakes.Add (new Partake { Id = Data.NewId (), UserId = u.Id, ActivityId = a ["id"], Type = req ["type"] ?? "1", Date = DateTime.Now });
			a ["partakeCount"] = (int.Parse (a ["partakeCount"]) + 1).ToString ();
			Dictionary<string, string> task = Data.Tasks.FirstOrDefault (t => t ["tobj"] == "activity");
			double score;
			if (task != null && double.TryParse (a ["score"], NumberStyles.Float, CultureInfo.InvariantCulture, out score) && score > 0)
				Award (u, score, task ["tid"], task ["tname"] + " " + a ["name"], task ["ticon"], task ["ttype"], "activity");
			return Obj ("result", "1");
		}

		object QueryByTypeModel (Request req)
		{
			double version = ParseDouble (req ["modelVersion"]);
			List<Dictionary<string, string>> rows = Data.Models.Where (m => m ["typeId"] == req ["typeId"]
				&& (double.IsNaN (version) || !m.ContainsKey ("modelVersion") || ParseDouble (m ["modelVersion"]) <= version)).ToList ();
			return rows.Count == 0 ? "null" : (object)rows;
		}

		object QueryModelsById (Request req)
		{
			Dictionary<string, string> m = Data.Models.FirstOrDefault (x => x ["id"] == req ["id"]);
			if (m == null)
				return "null";
			return new List<object> { Obj ("ios", m ["ios"], "androId", m ["android"], "createTime", m ["createTime"]) };
		}

		object GetCommon (Request req)
		{
			Dictionary<string, string> c = Data.Common.FirstOrDefault (x => x ["id"] == req ["id"] && x ["type"] == req ["type"]);
			return Obj ("content", c == null ? "" : c ["content"]);
		}

		object GetVersion (Request req, string name)
		{
			Dictionary<string, string> v = Data.Versions.FirstOrDefault (x => x ["interface"] == name && x ["platform"] == req ["platform"]);
			if (v == null)
				return "null";
			return Obj ("Prompt", v ["Prompt"], "versionNo", v ["versionNo"], "url", v ["url"], "must", v ["must"]);
		}
	}
}
