// Replacement for Mimi's backend server: accounts, profiles, third-party bindings and the follow graph (mimi/user/)
using System;
using System.Collections.Generic;
using System.Linq;

namespace MimiServer
{
	public partial class Backend
	{
		static readonly Random Rand = new Random ();

		void AddUserRoutes ()
		{
			Route ("user/getRegCodeAdd", GetRegCode);
			Route ("user/getCodeChange", GetCodeChange);
			Route ("user/register", Register);
			Route ("user/login", Login);
			Route ("user/authorizationLogin", AuthorizationLogin);
			Route ("user/authorizationBind", AuthorizationBind);
			Route ("user/queryAllAuthorization", QueryAllAuthorization);
			Route ("user/delAuthorization", DelAuthorization);
			Route ("user/changePwd", ChangePwd);
			Route ("user/changePwdByPhone", ChangePwdByPhone);
			Route ("user/updateUser2", UpdateUser);
			Route ("user/queryUser", QueryUser);
			Route ("user/getPersonal", GetPersonal);
			Route ("user/addFollow", AddFollow);
			Route ("user/delFollow", DelFollow);
			Route ("user/getFriends", req => FollowList (req, "friends"));
			Route ("user/refreshFollows", req => FollowList (req, "follows"));
			Route ("user/refreshFans", req => FollowList (req, "fans"));
			Route ("user/findUser", FindUser);
			Route ("user/getRecommendUser", RecommendUsers);
			Route ("user/getRecommendUser2", RecommendUsers);
			Route ("user/getMapRecommendUser", MapRecommendUsers);
			Route ("user/queryMailList", QueryMailList);
			Route ("user/updateFriendRemark", UpdateFriendRemark);
			Route ("user/getBusiness", GetBusiness);
		}

		/// <summary>The USER shape; with a viewer, also isFollow and friendRemark.</summary>
		Dictionary<string, object> UserJson (User u, User viewer = null)
		{
			Dictionary<string, object> d = Obj ("id", u.Id.ToString (), "username", u.Username, "nickname", u.Nickname, "age", u.Age, "sex", u.Sex,
				"head", u.Head, "profiles", u.Profiles, "email", u.Email, "business", u.Business.ToString ());
			if (viewer != null) {
				d ["isFollow"] = Data.IsFollowing (viewer.Id, u.Id) ? "1" : "0";
				d ["friendRemark"] = Data.RemarkOf (viewer.Id, u.Id);
			}
			return d;
		}

		User FindByName (string name)
		{
			return Data.Users.FirstOrDefault (u => u.Username == name);
		}

		User FindByPhone (string phone, string country)
		{
			return Data.Users.FirstOrDefault (u => u.Phone == phone && (country == null || u.Country == country));
		}

		/// <summary>Makes a 6-digit code for a phone (the SMS gateway's job) and keeps it in the outbox.</summary>
		string SendCode (string phone, string country, string purpose)
		{
			Data.Codes.RemoveAll (c => c.Phone == phone && c.Country == country && c.Purpose == purpose);
			string code = Data.FixedSmsCode != "" ? Data.FixedSmsCode : Rand.Next (100000, 1000000).ToString ();
			Data.Codes.Add (new SmsCode { Phone = phone, Country = country, Code = code, Purpose = purpose, Sent = DateTime.Now });
			// the SMS gateway stand-in: the message the phone would receive
			Console.WriteLine ("SMS to " + country + " " + phone + ": your Mimi code is " + code);
			return code;
		}

		/// <summary>"0" the code is right and fresh, "1" expired, "2" wrong or never sent.</summary>
		string CheckCode (string phone, string country, string purpose, string code)
		{
			SmsCode sms = Data.Codes.FirstOrDefault (c => c.Phone == phone && c.Country == country && c.Purpose == purpose);
			if (sms == null || sms.Code != code)
				return "2";
			return (DateTime.Now - sms.Sent).TotalSeconds > 600 ? "1" : "0";
		}

		object GetRegCode (Request req)
		{
			string phone = req ["phone"] ?? "", country = req ["country"] ?? "86";
			if (phone.Length == 0 || FindByPhone (phone, country) != null)
				return Obj ("result", "0");
			SendCode (phone, country, "register");
			return Obj ("result", "1");
		}

		object GetCodeChange (Request req)
		{
			string phone = req ["phone"] ?? "", country = req ["country"] ?? "86";
			if (FindByPhone (phone, country) == null)
				return Obj ("result", "0");
			SendCode (phone, country, "change");
			return Obj ("result", "1");
		}

		object Register (Request req)
		{
			string name = (req.Enc ("username") ?? "").Trim (), password = req.Enc ("password") ?? "";
			string phone = req ["phone"] ?? "", country = req ["country"] ?? "86";
			Dictionary<string, object> errors = new Dictionary<string, object> ();
			if (name.Length == 0)
				errors ["username"] = "请输入淘密号";
			else if (FindByName (name) != null)
				errors ["username"] = "该淘密号已被注册";
			if (password.Length == 0)
				errors ["password"] = "请输入密码";
			if (FindByPhone (phone, country) != null)
				errors ["phone"] = "该手机号已被注册";
			else if (CheckCode (phone, country, "register", req ["code"]) != "0")
				errors ["code"] = "验证码错误或已过期";
			if (errors.Count > 0)
				return Obj ("result", "1", "error", errors);
			Data.Codes.RemoveAll (c => c.Phone == phone && c.Country == country && c.Purpose == "register");
			User u = new User { Id = Data.NewId (), Username = name, Nickname = name, Password = password, Phone = phone, Country = country };
			u.Tokens.Add (Guid.NewGuid ().ToString ("N"));
			Data.Users.Add (u);
			return Obj ("result", "0", "id", u.Id.ToString (), "token", u.Tokens.Last ());
		}

		/// <summary>The login answer: result "1", a new token and the USER keys.</summary>
		object LoggedIn (User u, string clientId)
		{
			u.Tokens.Add (Guid.NewGuid ().ToString ("N"));
			if (clientId != null)
				u.ClientId = clientId;
			Dictionary<string, object> d = UserJson (u);
			d ["result"] = "1";
			d ["token"] = u.Tokens.Last ();
			return d;
		}

		User CheckPassword (string name, string password)
		{
			User u = FindByName (name) ?? Data.Users.FirstOrDefault (x => x.Phone != "" && x.Phone == name);
			return u != null && u.Password == password ? u : null;
		}

		object Login (Request req)
		{
			User u = CheckPassword (req ["username"], req ["password"]);
			return u == null ? Obj ("result", "0") : LoggedIn (u, req ["clientId"]);
		}

		object AuthorizationLogin (Request req)
		{
			Binding b = Data.Bindings.FirstOrDefault (x => x.Type == req ["type"] && x.OpenId == req ["openid"]);
			User u = b == null ? null : Data.FindUser (b.UserId);
			if (u == null)
				return Obj ("result", "0");
			b.AccessToken = req ["accessToken"];
			return LoggedIn (u, req ["clientId"]);
		}

		object AuthorizationBind (Request req)
		{
			User u = req ["token"] != null ? Caller (req) : CheckPassword (req ["username"], req ["password"]);
			if (u == null)
				return Obj ("result", "0");
			string type = req ["type"], openid = req ["openid"];
			if (string.IsNullOrEmpty (openid) || Data.Bindings.Any (x => x.Type == type && x.OpenId == openid && x.UserId != u.Id))
				return Obj ("result", "-1");
			Data.Bindings.RemoveAll (x => x.UserId == u.Id && x.Type == type);
			Data.Bindings.Add (new Binding { UserId = u.Id, Type = type, OpenId = openid, AccessToken = req ["accessToken"] });
			if (req ["clientId"] != null)
				u.ClientId = req ["clientId"];
			return Obj ("result", "1");
		}

		object QueryAllAuthorization (Request req, User me)
		{
			return Data.Bindings.Where (b => b.UserId == me.Id).Select (b => Obj ("type", b.Type)).ToList ();
		}

		object DelAuthorization (Request req, User me)
		{
			int n = Data.Bindings.RemoveAll (b => b.UserId == me.Id && b.Type == req ["type"]);
			return Obj ("result", n > 0 ? "1" : "0");
		}

		object ChangePwd (Request req)
		{
			User u = CheckPassword (req.Enc ("username"), req.Enc ("password"));
			string newPassword = req.Enc ("newPassword") ?? "";
			if (u == null)
				return Obj ("result", "0");
			if (newPassword.Length == 0)
				return Obj ("result", "2");
			u.Password = newPassword;
			u.Tokens.Clear ();
			return Obj ("result", "1");
		}

		object ChangePwdByPhone (Request req)
		{
			string phone = req ["phone"], country = req ["country"] ?? "86";
			string check = CheckCode (phone, country, "change", req ["code"]);
			User u = FindByPhone (phone, country);
			if (check != "0" || u == null)
				return Obj ("result", u == null ? "2" : check);
			Data.Codes.RemoveAll (c => c.Phone == phone && c.Country == country && c.Purpose == "change");
			u.Password = req ["password"] ?? "";
			u.Tokens.Clear ();
			return Obj ("result", "0");
		}

		object UpdateUser (Request req)
		{
			User me = Caller (req);
			if (me == null || me.Id.ToString () != req ["userId"])
				return Unauthorized ();
			if (req ["head"] != null)
				me.Head = req ["head"];
			if (req ["nickname"] != null)
				me.Nickname = req.Enc ("nickname");
			if (req ["email"] != null)
				me.Email = req.Enc ("email");
			if (req ["profiles"] != null)
				me.Profiles = req.Enc ("profiles");
			if (req ["sex"] != null)
				me.Sex = req ["sex"];
			if (req ["age"] != null)
				me.Age = req ["age"];
			return Obj ("result", "1");
		}

		object QueryUser (Request req)
		{
			User u = Data.FindUser (req ["userId"]);
			if (u == null)
				return Obj ();
			return UserJson (u, Data.FindUser (req ["uid"]) ?? Caller (req));
		}

		object GetPersonal (Request req)
		{
			long id = req.Long ("userId");
			return Obj ("dynamics", Data.Posts.Count (p => p.UserId == id && !p.Deleted).ToString (),
				"follows", Data.Follows.Count (f => f.UserId == id).ToString (),
				"fans", Data.Follows.Count (f => f.FriendId == id).ToString ());
		}

		object AddFollow (Request req)
		{
			User me = Caller (req), friend = Data.FindUser (req ["friendId"]);
			if (me == null)
				return Unauthorized ();
			if (friend == null || friend.Id == me.Id)
				return Obj ("result", "0");
			if (!Data.IsFollowing (me.Id, friend.Id))
				Data.Follows.Add (new Follow { Id = Data.NewId (), UserId = me.Id, FriendId = friend.Id, CreateTime = DateTime.Now });
			return Obj ("result", "1");
		}

		object DelFollow (Request req, User me)
		{
			long friend = req.Long ("friendId");
			Data.Follows.RemoveAll (f => f.UserId == me.Id && f.FriendId == friend);
			return Obj ("result", "1");
		}

		/// <summary>getFriends (mutual), refreshFollows (whom userId follows), refreshFans (who follows userId): newest first, paged by followId.</summary>
		object FollowList (Request req, string kind)
		{
			long owner = req.Long ("userId"), minId = req.Long ("minId");
			User viewer = Data.FindUser (req ["uid"]) ?? Caller (req);
			IEnumerable<KeyValuePair<long, long>> edges; // followId -> the listed user
			if (kind == "fans")
				edges = Data.Follows.Where (f => f.FriendId == owner).Select (f => new KeyValuePair<long, long> (f.Id, f.UserId));
			else
				edges = Data.Follows.Where (f => f.UserId == owner && (kind == "follows" || Data.IsFollowing (f.FriendId, owner)))
					.Select (f => new KeyValuePair<long, long> (f.Id, f.FriendId));
			List<object> rows = new List<object> ();
			foreach (KeyValuePair<long, long> e in edges.Where (e => minId == 0 || e.Key < minId).OrderByDescending (e => e.Key).Take (Number (req, 20))) {
				User u = Data.FindUser (e.Value);
				if (u == null)
					continue;
				Dictionary<string, object> d = UserJson (u);
				d ["followId"] = e.Key.ToString ();
				d ["isFriend"] = viewer != null && Data.IsFollowing (viewer.Id, u.Id) ? "1" : "0";
				d ["friendRemark"] = viewer == null ? "" : Data.RemarkOf (viewer.Id, u.Id);
				rows.Add (d);
			}
			return rows;
		}

		object FindUser (Request req)
		{
			string text = (req ["parameter"] ?? "").Trim ();
			User viewer = Caller (req);
			if (text.Length == 0)
				return new List<object> ();
			return Data.Users.Where (u => (viewer == null || u.Id != viewer.Id) && (u.Username.IndexOf (text, StringComparison.OrdinalIgnoreCase) >= 0
				|| u.Nickname.IndexOf (text, StringComparison.OrdinalIgnoreCase) >= 0 || u.Phone == text))
				.Take (50).Select (u => UserJson (u, viewer)).ToList ();
		}

		/// <summary>Ordinary users the caller does not follow yet, the most followed first.</summary>
		object RecommendUsers (Request req, User me)
		{
			return Data.Users.Where (u => u.Id != me.Id && u.Business == 0 && !Data.IsFollowing (me.Id, u.Id))
				.OrderByDescending (u => Data.Follows.Count (f => f.FriendId == u.Id)).ThenByDescending (u => u.Id)
				.Take (Number (req, 50)).Select (u => UserJson (u, me)).ToList ();
		}

		object GetBusiness (Request req)
		{
			User me = Caller (req);
			return Data.Users.Where (u => u.Business > 0).Take (Number (req, 50)).Select (u => UserJson (u, me)).ToList ();
		}

		/// <summary>The users asked for, in the order asked (an unknown id is left out).</summary>
		object MapRecommendUsers (Request req)
		{
			User me = Caller (req);
			List<object> rows = new List<object> ();
			foreach (string id in (req ["userIds"] ?? "").Split (new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)) {
				User u = Data.FindUser (id.Trim ());
				if (u != null)
					rows.Add (UserJson (u, me));
			}
			return rows;
		}

		static string Digits (string phone)
		{
			string d = new string (phone.Where (char.IsDigit).ToArray ());
			return d.Length == 13 && d.StartsWith ("86") ? d.Substring (2) : d;
		}

		/// <summary>Registered users among the address book's numbers; phone is the contact's own text.</summary>
		object QueryMailList (Request req)
		{
			User me = Caller (req);
			List<object> rows = new List<object> ();
			foreach (string contact in (req ["mailList"] ?? "").Split (',').Where (c => c.Trim ().Length > 0).Distinct ()) {
				User u = Data.Users.FirstOrDefault (x => x.Phone != "" && Digits (x.Phone) == Digits (contact));
				if (u == null || me != null && u.Id == me.Id)
					continue;
				Dictionary<string, object> d = UserJson (u, me);
				d ["isFollow"] = me != null && Data.IsFollowing (me.Id, u.Id) ? "1" : "0";
				d ["phone"] = contact;
				rows.Add (d);
			}
			return rows;
		}

		object UpdateFriendRemark (Request req, User me)
		{
			Data.Remarks [me.Id + ":" + req.Long ("friendId")] = req ["friendRemark"] ?? "";
			return Obj ("result", "1");
		}
	}
}
