// Replacement for Mimi's backend server: posts ("mimi"), feeds, favourites, the radar search and shares (mimi/dynamic/)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;

namespace MimiServer
{
	public partial class Backend
	{
		void AddDynamicRoutes ()
		{
			Route ("dynamic/addDynamic", AddDynamic);
			Route ("dynamic/downPull", req => Feed (req, true));
			Route ("dynamic/upPull", req => Feed (req, false));
			Route ("dynamic/downPullByUser", req => UserPosts (req, true));
			Route ("dynamic/upPullByUser", req => UserPosts (req, false));
			Route ("dynamic/downPullByFavorite", req => FavoritePosts (req, true));
			Route ("dynamic/upPullByFavorite", req => FavoritePosts (req, false));
			Route ("dynamic/queryDynamic", QueryDynamic);
			Route ("dynamic/queryDynamicById", QueryDynamicById);
			Route ("dynamic/queryDiscernImg", QueryDiscernImg);
			Route ("dynamic/searchMap", SearchMap);
			Route ("dynamic/deleteDynamic", DeleteDynamic);
			Route ("dynamic/favoriteDynamic", FavoriteDynamic);
			Route ("dynamic/deleteDavorite", DeleteFavorite);
			Route ("dynamic/reportDynamic", ReportDynamic);
			Route ("dynamic/encryptShare", EncryptShare);
			Route ("dynamic/addScoreForShare", AddScoreForShare);
		}

		List<object> UserRefs (IEnumerable<long> ids)
		{
			return ids.Select (id => Data.FindUser (id)).Where (u => u != null).Select (u => (object)Obj ("id", u.Id.ToString (), "nickname", u.Nickname)).ToList ();
		}

		/// <summary>The POST shape for a viewer; withUser adds the poster's USER keys but id.</summary>
		Dictionary<string, object> PostJson (Post p, User viewer, bool withUser)
		{
			Post original = p.DynamicId == p.Id ? p : Data.FindPost (p.DynamicId);
			Dictionary<string, object> d = Obj ("ID", p.Id.ToString (), "dynamicId", p.DynamicId.ToString (), "userId", p.UserId.ToString (),
				"authorUser", p.AuthorId == 0 ? new List<object> () : UserRefs (new[] { p.AuthorId }),
				"type", p.Type, "createtime", Date (p.CreateTime), "title", p.Title, "forwordTitle", p.ForwordTitle, "content", p.Content,
				"discernImg", p.DiscernImg, "status", "1",
				"likes", Data.Likes.Count (l => l.PostId == p.Id).ToString (),
				"comments", Data.Comments.Count (c => c.PostId == p.Id).ToString (),
				"forwardNum", Data.Posts.Count (f => f.ForwardId == p.Id && !f.Deleted).ToString (),
				"remindUser", UserRefs (p.Remind), "oldRemindUser", UserRefs (p.OldRemind),
				"isExist", original != null ? "1" : "0",
				"isLike", viewer != null && Data.Likes.Any (l => l.PostId == p.Id && l.UserId == viewer.Id) ? "1" : "0",
				"address", p.Address, "longitude", p.Longitude, "latitude", p.Latitude);
			User poster = Data.FindUser (p.UserId);
			if (withUser && poster != null)
				foreach (KeyValuePair<string, object> kv in UserJson (poster, viewer))
					if (kv.Key != "id")
						d [kv.Key] = kv.Value;
			return d;
		}

		/// <summary>Newest first: newer than after (newest when 0) or older than before.</summary>
		static IEnumerable<T> Page<T> (IEnumerable<T> rows, Func<T, long> id, bool newer, long cursor, int number)
		{
			rows = rows.Where (r => cursor == 0 || (newer ? id (r) > cursor : id (r) < cursor));
			return rows.OrderByDescending (id).Take (number);
		}

		object AddDynamic (Request req)
		{
			string text = req ["json"] ?? "";
			JsonElement json;
			try {
				json = JsonDocument.Parse (text).RootElement;
			} catch (JsonException) {
				json = JsonDocument.Parse (FormDecode (text)).RootElement; // the app's own URL-encoding under the form's
			}
			Func<string, string> field = name => {
				JsonElement v;
				return json.TryGetProperty (name, out v) ? (v.ValueKind == JsonValueKind.String ? v.GetString () : v.ToString ()) : "";
			};
			User me = Data.Authorize (field ("tokenId") != "" ? field ("tokenId") : field ("userId"), field ("token"));
			if (me == null)
				return Unauthorized ();
			Post p = new Post { Id = Data.NewId (), UserId = me.Id, Type = field ("type"), Title = field ("title"), Content = field ("content"),
				DiscernImg = field ("discernImg"), Address = field ("address"), Longitude = field ("longitude"), Latitude = field ("latitude"),
				IconUrl = field ("icon_url"), CreateTime = DateTime.Now };
			p.Remind = field ("remind").Split (',').Select (s => { long v; return long.TryParse (s.Trim (), out v) ? v : 0; })
				.Where (v => v > 0 && Data.FindUser (v) != null).Distinct ().ToList ();
			p.DynamicId = p.Id;
			long forwardId;
			if (long.TryParse (field ("forwardId"), out forwardId)) {
				Post forwarded = Data.FindPost (forwardId);
				if (forwarded == null)
					return Obj ("result", "0");
				Post original = Data.Posts.FirstOrDefault (x => x.Id == forwarded.DynamicId) ?? forwarded;
				p.ForwardId = forwarded.Id;
				p.DynamicId = original.Id;
				p.AuthorId = original.UserId;
				p.OldRemind = original.Remind.ToList ();
				p.ForwordTitle = field ("forwordTitle");
				if (!p.Type.StartsWith ("Forward"))
					p.Type = "Forward_" + p.Type;
			}
			Data.Posts.Add (p);
			return Obj ("result", "1", "dynamicId", p.Id.ToString ());
		}

		/// <summary>downPull / upPull: the caller's and followed users' posts.</summary>
		object Feed (Request req, bool newer)
		{
			User me = Caller (req);
			if (me == null)
				return Unauthorized ();
			IEnumerable<Post> posts = Data.Posts.Where (p => !p.Deleted && (p.UserId == me.Id || Data.IsFollowing (me.Id, p.UserId)));
			long cursor = newer ? req.Long ("maxId") : req.Long ("dynamicId");
			if (cursor == 0)
				cursor = newer ? req.Long ("dynamicId") : req.Long ("maxId");
			return Page (posts, p => p.Id, newer, cursor, Number (req, 20)).Select (p => (object)PostJson (p, me, true)).ToList ();
		}

		object UserPosts (Request req, bool newer)
		{
			long owner = req.Long ("userId");
			IEnumerable<Post> posts = Data.Posts.Where (p => !p.Deleted && p.UserId == owner);
			return Page (posts, p => p.Id, newer, req.Long (newer ? "maxId" : "dynamicId"), Number (req, 10))
				.Select (p => (object)PostJson (p, Caller (req), false)).ToList ();
		}

		/// <summary>A user's favourites, paged by favoriteId; rows are POST + favoriteId.</summary>
		object FavoritePosts (Request req, bool newer)
		{
			long owner = req.Long ("userId");
			IEnumerable<Favorite> favs = Data.Favorites.Where (f => f.UserId == owner && Data.FindPost (f.PostId) != null);
			List<object> rows = new List<object> ();
			foreach (Favorite f in Page (favs, f => f.Id, newer, req.Long (newer ? "maxId" : "dynamicId"), Number (req, 10))) {
				Dictionary<string, object> d = PostJson (Data.FindPost (f.PostId), Caller (req), false);
				d ["favoriteId"] = f.Id.ToString ();
				rows.Add (d);
			}
			return rows;
		}

		object QueryDynamic (Request req)
		{
			Post p = Data.FindPost (req.Long ("dynamicId"));
			return p == null ? "null" : (object)PostJson (p, Caller (req), true);
		}

		object QueryDynamicById (Request req)
		{
			Post p = Data.FindPost (req.Long ("dynamicId"));
			return p == null ? "null" : (object)PostJson (p, null, false);
		}

		object QueryDiscernImg (Request req)
		{
			Post p = Data.FindPost (req.Long ("dynamicId"));
			return p == null ? "null" : (object)Obj ("discernImg", p.DiscernImg);
		}

		static double ParseDouble (string s)
		{
			double v;
			return double.TryParse (s, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : double.NaN;
		}

		/// <summary>Great-circle distance in metres.</summary>
		static double Distance (double lat1, double lng1, double lat2, double lng2)
		{
			double r = Math.PI / 180, dLat = (lat2 - lat1) * r, dLng = (lng2 - lng1) * r;
			double a = Math.Sin (dLat / 2) * Math.Sin (dLat / 2) + Math.Cos (lat1 * r) * Math.Cos (lat2 * r) * Math.Sin (dLng / 2) * Math.Sin (dLng / 2);
			return 6371000 * 2 * Math.Atan2 (Math.Sqrt (a), Math.Sqrt (1 - a));
		}

		/// <summary>Posts with coordinates within radius metres of the point, nearest first (Baidu LBS-cloud naming).</summary>
		object SearchMap (Request req)
		{
			double lng = ParseDouble (req ["longitude"]), lat = ParseDouble (req ["latitude"]), radius = ParseDouble (req ["radius"] ?? "10000");
			int number = Number (req, 30), page = Math.Max (1, (int)req.Long ("page"));
			var near = Data.Posts.Where (p => !p.Deleted && !double.IsNaN (ParseDouble (p.Longitude)) && !double.IsNaN (ParseDouble (p.Latitude)))
				.Select (p => new { Post = p, Metres = Distance (lat, lng, ParseDouble (p.Latitude), ParseDouble (p.Longitude)) })
				.Where (x => x.Metres <= radius).OrderBy (x => x.Metres).ToList ();
			List<object> datas = new List<object> ();
			foreach (var x in near.Skip ((page - 1) * number).Take (number)) {
				User u = Data.FindUser (x.Post.UserId);
				datas.Add (Obj ("icon_url", u != null ? u.Head : x.Post.IconUrl, "userId", x.Post.UserId.ToString (),
					"_location", x.Post.Longitude + "," + x.Post.Latitude, "mid", x.Post.Id.ToString (), "_distance", ((int)x.Metres).ToString (),
					"user", Obj ("sex", u != null ? u.Sex : "1", "nickname", u != null ? u.Nickname : "")));
			}
			return Obj ("count", near.Count.ToString (), "datas", datas);
		}

		object DeleteDynamic (Request req, User me)
		{
			Post p = Data.FindPost (req.Long ("dynamicId"));
			if (p == null || p.UserId != me.Id)
				return "0";
			p.Deleted = true;
			return "1";
		}

		object FavoriteDynamic (Request req, User me)
		{
			Post p = Data.FindPost (req.Long ("dynamicId"));
			if (p == null)
				return Obj ("result", "0");
			if (!Data.Favorites.Any (f => f.UserId == me.Id && f.PostId == p.Id))
				Data.Favorites.Add (new Favorite { Id = Data.NewId (), UserId = me.Id, PostId = p.Id, CreateTime = DateTime.Now });
			return Obj ("result", "1");
		}

		object DeleteFavorite (Request req, User me)
		{
			long id = req.Long ("dynamicId");
			Data.Favorites.RemoveAll (f => f.UserId == me.Id && f.PostId == id);
			return Obj ("result", "1");
		}

		object ReportDynamic (Request req, User me)
		{
			Data.Reports.Add (new Report { Id = Data.NewId (), UserId = me.Id, PostId = req.Long ("dynamicId"), CreateTime = DateTime.Now });
			return Obj ("result", "1");
		}

		/// <summary>Keeps a share record under a short key; the share page is mimi/share.html?id=key.</summary>
		object EncryptShare (Request req)
		{
			Share s = new Share { Id = Data.NewId (), Title = req ["title"] ?? "", Video = req ["video"] ?? "", Key = req ["key"] ?? "", Author = req ["author"] ?? "",
				Type = req ["type"] ?? "Picture", Angle = req ["angle"] ?? "0", VideoWidth = req ["videoWidth"] ?? "0", VideoHeight = req ["videoHeight"] ?? "0" };
			s.Str = Convert.ToBase64String (Guid.NewGuid ().ToByteArray ()).TrimEnd ('=').Replace ('+', '-').Replace ('/', '_');
			Data.Shares.Add (s);
			return Obj ("slogan", Data.ShareSlogan.Replace ("{author}", s.Author), "str", s.Str);
		}

		object AddScoreForShare (Request req, User me)
		{
			ScoreRecord r = DoTask (me, "Share");
			return Obj ("result", r != null ? "1" : "0");
		}
	}
}
