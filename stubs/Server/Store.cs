// Replacement for Mimi's backend server: the in-memory data (seeded operator content plus everything the app creates)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace MimiServer
{
	public class User
	{
		public long Id;
		public string Username = "", Password = "", Nickname = "", Age = "0", Sex = "1", Head = "0", Profiles = "", Email = "";
		public string Phone = "", Country = "86", ClientId = "";
		public int Business;
		public List<string> Tokens = new List<string> ();
	}

	public class Post
	{
		public long Id, DynamicId, UserId, AuthorId, ForwardId; // DynamicId = the original (= Id unless a forward); ForwardId = the post forwarded
		public string Type = "mimi", Title = "", ForwordTitle = "", Content = "", DiscernImg = "", Address = "", Longitude = "", Latitude = "", IconUrl = "";
		public List<long> Remind = new List<long> (), OldRemind = new List<long> ();
		public DateTime CreateTime;
		public bool Deleted;
	}

	public class Comment
	{
		public long Id, PostId, UserId, ReplyId, ReplyTo; // ReplyId = the user answered, ReplyTo = the comment answered
		public string Content = "";
		public DateTime CreateTime;
	}

	public class Like { public long Id, PostId, UserId; public DateTime CreateTime; }
	public class Follow { public long Id, UserId, FriendId; public DateTime CreateTime; }
	public class Favorite { public long Id, UserId, PostId; public DateTime CreateTime; }
	public class Report { public long Id, UserId, PostId; public DateTime CreateTime; }
	public class Binding { public long UserId; public string Type, OpenId, AccessToken; }
	public class SmsCode { public string Phone, Country, Code, Purpose; public DateTime Sent; }
	public class Share { public long Id; public string Str, Title, Video, Key, Author, Type, Angle, VideoWidth, VideoHeight; }

	public class ScoreRecord
	{
		public long Id, UserId;
		public string TaskId = "", Info = "", Icon = "0", Type = "0", TaskType = "", Obj = ""; // Type "0" earned, "1" spent; TaskType, Obj = the task's ttype, tobj
		public double Score;
		public DateTime Date;
	}

	public class Exchange
	{
		public long Id, UserId;
		public string GoodsId, Score, UserName = "", Phone = "", Postcode = "", City = "", Address = "";
		public DateTime Date;
	}

	public class Partake { public long Id, UserId; public string ActivityId, Type; public DateTime Date; }

	public class Contestant
	{
		public long Id, UserId;
		public string Name = "", Birthday = "", Head = "0", Region = "", Phone = "", Declaration = "", Bust = "", Waist = "", Hips = "";
		public DateTime RegisterTime;
	}

	public class Album { public long Id, ContestantId; public string Url, Type; }
	public class Vote { public long Id, VoterId, ContestantId; public int Votes; public DateTime Date; }
	public class MediaFile { public string Url, Text; }

	/// <summary>All the data. Operator content comes from the seed file; rows of it are string maps sent as they are.</summary>
	public class Store
	{
		// Seeded operator content
		public List<Dictionary<string, string>> Versions = new List<Dictionary<string, string>> ();     // interface, platform, Prompt, versionNo, url, must
		public List<Dictionary<string, string>> Common = new List<Dictionary<string, string>> ();       // id, type, content
		public List<Dictionary<string, string>> Adverts = new List<Dictionary<string, string>> ();      // type + the advert keys
		public List<Dictionary<string, string>> Bulletins = new List<Dictionary<string, string>> ();
		public List<Dictionary<string, string>> Activities = new List<Dictionary<string, string>> ();
		public List<Dictionary<string, string>> ActivityContents = new List<Dictionary<string, string>> (); // relationId = activity id
		public List<Dictionary<string, string>> GoodsAreas = new List<Dictionary<string, string>> ();
		public List<Dictionary<string, string>> Goods = new List<Dictionary<string, string>> ();         // gaid = area, limit = exchanges a user may make
		public List<Dictionary<string, string>> Tasks = new List<Dictionary<string, string>> ();         // tobj names what earns it ("1" sign-in, "decipher", "Share")
		public List<Dictionary<string, string>> ModelTypes = new List<Dictionary<string, string>> ();    // types = the MType name
		public List<Dictionary<string, string>> Models = new List<Dictionary<string, string>> ();        // typeId, modelVersion = the lowest app model version
		public List<Dictionary<string, string>> MissAsiaEvents = new List<Dictionary<string, string>> ();
		public Dictionary<string, string> Rules = new Dictionary<string, string> ();   // dailyScoreLimit, continuAttendScore, dailyBallots
		public Dictionary<string, string> Duiba = new Dictionary<string, string> ();   // url, appKey, appSecret
		public string SpecialGoodsAreaId = "", ShareSlogan = "";
		public string FixedSmsCode = ""; // a test SMS gateway's fixed code ("" = a random code each time)
		public List<MediaFile> MediaFiles = new List<MediaFile> ();

		// Made by the app's calls (users and posts also seeded)
		public List<User> Users = new List<User> ();
		public List<Post> Posts = new List<Post> ();
		public List<Comment> Comments = new List<Comment> ();
		public List<Like> Likes = new List<Like> ();
		public List<Follow> Follows = new List<Follow> ();
		public Dictionary<string, string> Remarks = new Dictionary<string, string> (); // "me:friend" -> remark
		public Dictionary<long, double[]> Positions = new Dictionary<long, double[]> (); // the LBS cloud: user -> {latitude, longitude} their phone reported
		public List<Favorite> Favorites = new List<Favorite> ();
		public List<Report> Reports = new List<Report> ();
		public List<Binding> Bindings = new List<Binding> ();
		public List<SmsCode> Codes = new List<SmsCode> ();   // the SMS outbox: the last code per phone and purpose
		public List<Share> Shares = new List<Share> ();
		public List<ScoreRecord> ScoreRecords = new List<ScoreRecord> ();
		public List<Exchange> Exchanges = new List<Exchange> ();
		public List<Partake> Partakes = new List<Partake> ();
		public List<Contestant> Contestants = new List<Contestant> ();
		public List<Album> Albums = new List<Album> ();
		public List<Vote> Votes = new List<Vote> ();
		public Dictionary<string, byte[]> Media = new Dictionary<string, byte[]> (); // "host/key" -> bytes

		long nextId = 1000;
		public long NextId { get { return nextId; } set { nextId = value; } } // kept in a saved store
		static readonly byte[] Png = Convert.FromBase64String ("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");

		static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true, PropertyNameCaseInsensitive = true };

		/// <summary>Loads the seed file, or a store saved by Save.</summary>
		public static Store Load (string seedPath)
		{
			Store s = JsonSerializer.Deserialize<Store> (File.ReadAllText (seedPath), Options);
			foreach (Post p in s.Posts)
				if (p.DynamicId == 0)
					p.DynamicId = p.Id;
			s.nextId = Math.Max (s.nextId, s.Users.Select (u => u.Id).Concat (s.Posts.Select (p => p.Id)).DefaultIfEmpty ().Max () + 1);
			foreach (MediaFile f in s.MediaFiles)
				s.Media [MediaKey (new Uri (f.Url))] = f.Text == null ? Png : Encoding.UTF8.GetBytes (f.Text);
			return s;
		}

		public void Save (string path)
		{
			File.WriteAllText (path, JsonSerializer.Serialize (this, Options));
		}

		public static string MediaKey (Uri url)
		{
			return url.Host.ToLowerInvariant () + url.AbsolutePath;
		}

		/// <summary>A new numeric id, unique across the store (so later means larger).</summary>
		public long NewId ()
		{
			return nextId++;
		}

		public User FindUser (long id)
		{
			return Users.FirstOrDefault (u => u.Id == id);
		}

		public User FindUser (string id)
		{
			long v;
			return long.TryParse (id, out v) ? FindUser (v) : null;
		}

		public User Authorize (string id, string token)
		{
			User u = FindUser (id);
			return u != null && token != null && u.Tokens.Contains (token) ? u : null;
		}

		public Post FindPost (long id)
		{
			return Posts.FirstOrDefault (p => p.Id == id && !p.Deleted);
		}

		public bool IsFollowing (long user, long friend)
		{
			return Follows.Any (f => f.UserId == user && f.FriendId == friend);
		}

		public string RemarkOf (long me, long friend)
		{
			string r;
			return Remarks.TryGetValue (me + ":" + friend, out r) ? r : "";
		}

		public double ScoreOf (long user)
		{
			return ScoreRecords.Where (r => r.UserId == user).Sum (r => r.Score);
		}

		/// <summary>Points earned today (spending not counted).</summary>
		public double DayScoreOf (long user)
		{
			return ScoreRecords.Where (r => r.UserId == user && r.Type == "0" && r.Date.Date == DateTime.Now.Date).Sum (r => r.Score);
		}

		public int VotesOf (long contestant)
		{
			return Votes.Where (v => v.ContestantId == contestant).Sum (v => v.Votes);
		}

		public string Rule (string name, string fallback)
		{
			string v;
			return Rules.TryGetValue (name, out v) ? v : fallback;
		}
	}
}
