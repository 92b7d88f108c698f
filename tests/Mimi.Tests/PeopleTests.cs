/*
 * Drives the app through scripted command lists against an in-process server, then checks the
 * printed transcript together with the server's Store and the app's local SQL tables. Each test
 * opens an AppSession and seeds extra users, follows or positions into app.Server.Data. It then
 * passes commands to app.Run. As puts the login steps first, and ToSearch with Search build the
 * way to the friend search page. The transcript echoes each command after "> ", so tests split it
 * on an echoed show to read the panels in order. Later runs start with "wait 6" to check what
 * survives a new start, and disposing app.Server before a run makes its requests fail.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Mimi.Tests
{
	public class PeopleTests
	{
		/// A second ordinary user, lucy (id 300), whose phone is in the contacts stand-in's list.
		static void AddLucy (AppSession app)
		{
			// Sex "2" is the value the profile test shows as 女, and Profiles is the text that
			// recommendation cards print as _Lab_Signature.
			app.Server.Data.Users.Add (new MimiServer.User { Id = 300, Username = "lucy", Password = "lucy300", Nickname = "露西", Age = "22", Sex = "2", Profiles = "hi", Phone = "13800138002" });
		}

		/// Logs the user in, then runs the commands.
		static string[] As (string name, string password, params string[] commands)
		{
			// The order matters: ToLogin's steps, then the credentials' steps, then the caller's
			// commands, flattened into the one script that app.Run takes.
			return AppSession.ToLogin.Concat (AppSession.LogIn (name, password)).Concat (commands).ToArray ();
		}

		/// <summary>
		/// Root path of the stacked pages. Tap, type, drag and show paths under it reach controls
		/// by page and child name; for example, Pager + "SearchFriend/Parent/199" is the result row
		/// for user 199.
		/// </summary>
		const string Pager = "MainManagerController/Pager/";

		/// From the top bar's add-friend list to the search page.
		static readonly string[] ToSearch = { "tap MainManagerController/Common/BtnAddFriend", "call FunctionListPanel.OnAddFriendsBtnClicked", "wait 2", "call AddFriendsManager.OnSearchFriends", "wait" };

		/// <summary>
		/// Each search ends with a show of SearchFriend, so splitting the transcript on that echoed
		/// command gives one slice per search, in the order the searches ran.
		/// </summary>
		static string[] Search (string text)
		{
			return new[] { "type FindValueInput " + text, "tap FindFriendsBtn", "wait 2", "show SearchFriend" };
		}

		[Fact]
		public void SearchFindsUsersByMimiIdOrNickname ()
		{
			using (var app = new AppSession ()) {
				AddLucy (app);
				// Three searches in one script: by Mimi id (username), by nickname, and by a name
				// that no user has.
				string screen = app.Run (As ("marbury", "marbury199", ToSearch.Concat (Search ("lucy")).Concat (Search ("露西")).Concat (Search ("nobody")).ToArray ()));
				// Skip(1) drops the login and navigation output before the first show, so
				// shows[0], shows[1] and shows[2] match the three searches.
				string[] shows = screen.Split ("> show SearchFriend\n").Skip (1).ToArray ();
				// A result row is named by the user's id, and its icon is the next,
				// deeper-indented child, so the id search found lucy.
				Assert.Contains ("300\n      _Icon", shows [0]);
				Assert.Contains ("_NickName \"露西\"", shows [1]);
				// No _NickName label in the third slice means the unknown name produced no result
				// rows.
				Assert.DoesNotContain ("_NickName", shows [2]);
			}
		}

		[Fact]
		public void OtherUsersPageShowsProfileCountsPostsAndFollows ()
		{
			using (var app = new AppSession ()) {
				AddLucy (app);
				// Lucy finds marbury by nickname, opens row 199, shows his page and taps its
				// follow button.
				string screen = app.Run (As ("lucy", "lucy300", ToSearch.Concat (Search ("马布里")).Concat (new[] {
					"tap " + Pager + "SearchFriend/Parent/199", "wait 3", "show OtherPeople", "tap " + Pager + "OtherPeople/FollowBtn", "wait 2" }).ToArray ()));
				// Without a remark, the remarks label carries the nickname and _MiMiLab carries
				// the username.
				Assert.Contains ("_RemarksLab \"马布里\"\n  _MiMiLab \"marbury\"", screen);
				Assert.Contains ("mimiCount \"2\"", screen);
				Assert.Contains ("北京，我来了", screen);
				// The follow has to reach both sides: the server's follow list, with exactly one
				// entry for lucy, and the local FriendShip table.
				Assert.True (app.Server.Data.IsFollowing (300, 199));
				Assert.Single (app.Server.Data.Follows, f => f.UserId == 300);
				// The row's pipe-joined columns are 300, 199, relationship 1 and an empty last
				// column.
				Assert.Equal ("300|199|1|", app.Sql ("select * from FriendShip where Friend=199"));
				// after a restart the page knows the follow from the server: a tap unfollows
				screen = app.Run (new[] { "wait 6" }.Concat (ToSearch).Concat (Search ("马布里")).Concat (new[] { "tap " + Pager + "SearchFriend/Parent/199", "wait 3", "show fansCount", "tap " + Pager + "OtherPeople/FollowBtn", "wait 2" }).ToArray ());
				// fansCount counts lucy's follow on marbury's page. The page starts in the
				// followed state, so the same button tap now removes the follow on the server.
				Assert.Contains ("fansCount \"1\"", screen);
				Assert.False (app.Server.Data.IsFollowing (300, 199));
			}
		}

		[Fact]
		public void FriendsFollowsAndFansListPageAndSearch ()
		{
			using (var app = new AppSession ()) {
				AddLucy (app);
				var data = app.Server.Data;
				// Marbury follows 21 users who do not follow him back, and lucy as well, which
				// makes 22 follows, more than the first page holds.
				for (int i = 0; i < 21; i++) {
					data.Users.Add (new MimiServer.User { Id = 400 + i, Username = "fan" + i, Nickname = "粉丝" + i });
					data.Follows.Add (new MimiServer.Follow { Id = data.NewId (), UserId = 199, FriendId = 400 + i });
				}
				// Only lucy is followed both ways, so she alone is both a friend and a fan.
				data.Follows.Add (new MimiServer.Follow { Id = data.NewId (), UserId = 199, FriendId = 300 });
				data.Follows.Add (new MimiServer.Follow { Id = data.NewId (), UserId = 300, FriendId = 199 });
				string tabs = Pager + "Friend/_ToggleS/", screen = app.Run (As ("marbury", "marbury199", "tap MainManagerController/Common/BtnFriend", "wait 2", "show FriendsPanel",
					"tap " + tabs + "Fans", "wait 2", "show FansPanel", "tap " + tabs + "Follows", "wait 2", "show FollowsPanel", "call FriendSupervise.PullUp", "wait 2", "show FollowsPanel",
					"type " + Pager + "Friend/FollowsPanel/FindFriendsInput 露", "call FriendSupervise.OnFindBtnClicked", "show FollowsPanel",
					"drag " + Pager + "Friend/FollowsPanel/_ScrollviewSuperviseCtrl/scrollView 3000", "wait 2", "show FollowsPanel",
					"tap " + Pager + "Friend/FollowsPanel/Parent/300/_FollowBtn", "wait 2"));
				string[] shows = screen.Split ("> show ").Skip (1).ToArray ();
				// _NickName counts per show: friends 1, fans 1, follows 20 of 22 on the first
				// page, 22 after PullUp, 1 after searching "露", and still 1 after the drag.
				Assert.Equal (new[] { 1, 1, 20, 22, 1, 1 }, shows.Select (s => s.Split ("_NickName").Length - 1));
				Assert.Contains ("_NickName \"露西\"", shows [0]);
				Assert.Contains ("_NickName \"露西\"", shows [1]);
				Assert.Contains ("_NickName \"露西\"", shows [4]);
				Assert.Contains ("_NickName \"露西\"", shows [5]);
				// The local table keeps 21 follow rows for 199, the 22 follows minus lucy, whom
				// the last tap in the follows list unfollowed.
				Assert.Equal ("21", app.Sql ("select count(*) from FriendShip where User=199 and Relationship=1"));
				Assert.False (data.IsFollowing (199, 300));
				// offline, a pull to refresh fails with its tip and the list springs back
				app.Server.Dispose ();
				// A negative drag pulls the follows list down to refresh.
				screen = app.Run ("wait 6", "tap MainManagerController/Common/BtnFriend", "wait 2", "tap " + tabs + "Follows", "wait 2",
					"drag " + Pager + "Friend/FollowsPanel/_ScrollviewSuperviseCtrl/scrollView -2000", "wait 3", "show TipUI(Clone)", "show FollowsPanel");
				Assert.Contains ("_TipText \"网络连接失败，请检查网络后重试\"", screen);
				// The pull-down header object is gone, so the list returned to rest after the
				// failure tip.
				Assert.DoesNotContain ("pullDownTipObj", screen);
			}
		}

		[Fact]
		public void RecommendedUsersCanBeFollowedAndStayCachedOffline ()
		{
			using (var app = new AppSession ()) {
				AddLucy (app);
				// Lucy's card among the recommended users, keyed by her id, on the add-friend
				// page.
				string card = Pager + "AddNewFriend/_RecommendUser/ItemParent/300";
				string screen = app.Run (As ("marbury", "marbury199", "tap MainManagerController/Common/BtnAddFriend", "call FunctionListPanel.OnAddFriendsBtnClicked", "wait 2", "show " + card, "tap " + card + "/_Btn_Follow", "wait 2"));
				// The card shows her nickname with her Profiles text as the signature line.
				Assert.Contains ("_Lab_Name \"露西\"\n  _Lab_Signature \"hi\"", screen);
				Assert.Single (app.Server.Data.Follows, f => f.UserId == 199 && f.FriendId == 300);
				// From here every request fails, so the recommendation list can only come from the
				// cache.
				app.Server.Dispose ();
				// opened twice: the cached users both times
				string[] open = { "tap MainManagerController/Common/BtnAddFriend", "call FunctionListPanel.OnAddFriendsBtnClicked", "wait 2", "show " + card };
				// The page is opened, popped off the stack with RemovePageFromStack and opened
				// again. Splitting without Skip leaves the output before the first show at index
				// 0, so the two opens are shows[1] and shows[2].
				string[] shows = app.Run (new[] { "wait 6" }.Concat (open).Concat (new[] { "call MainManagerController.RemovePageFromStack", "wait" }).Concat (open).ToArray ()).Split ("> show ");
				Assert.Contains ("_Lab_Name \"露西\"", shows [1]);
				Assert.Contains ("_Lab_Name \"露西\"", shows [2]);
			}
		}

		[Fact]
		public void PhoneContactsOnMimiAreFollowedOthersInvitedBySms ()
		{
			using (var app = new AppSession ()) {
				AddLucy (app);
				// the stand-in's address book and eight more, so that the list is longer than the rows it keeps shown while it scrolls
				string book = app.Settings ["MIMI_CONTACTS"] = Path.Combine (app.DataPath, "contacts.json");
				Directory.CreateDirectory (app.DataPath);
				// TrimEnd() drops the trailing whitespace so that TrimEnd(']') reaches the array's
				// closing bracket. Eight comma-led entries, Friend 0 to Friend 7, are appended,
				// and the bracket is put back.
				File.WriteAllText (book, File.ReadAllText (Path.Combine (AppContext.BaseDirectory, "Device", "contacts.json")).TrimEnd ().TrimEnd (']')
					+ string.Concat (Enumerable.Range (0, 8).Select (i => ",{\"name\": \"Friend " + i + "\", \"phone\": \"1390000000" + i + "\"}")) + "]");
				string list = Pager + "MobileContacts/_Parent/";
				// In order: follow lucy through her row (keyed by her id), press the button on a
				// contact row keyed by a phone number, filter on "Liu Yang", drag the list and
				// show it.
				string screen = app.Run (As ("marbury", "marbury199", "tap MainManagerController/Common/BtnAddFriend", "call FunctionListPanel.OnAddFriendsBtnClicked", "wait 2",
					"call AddFriendsManager.OnMobileContacts", "wait 2", "show MobileContacts", "tap " + list + "300/_BtnFuc", "wait 2", "tap " + list + "13800138004/_BtnFuc",
					"type " + Pager + "MobileContacts/FindFriendsInput Liu Yang", "call MobileContactsManager.SearchMobileContacts", "drag " + Pager + "MobileContacts/UISV 600", "wait", "show _Parent"));
				// A contact who is a Mimi user gets a row named by the user id, with a 2x2 head
				// image and the Mimi nickname instead of the address book name.
				Assert.Contains ("300\n      _head (2x2)\n      _name \"露西\"", screen);
				Assert.Contains ("_name \"Chen Jing\"", screen);
				Assert.Single (app.Server.Data.Follows, f => f.UserId == 199 && f.FriendId == 300);
				// Only one follow or unfollow request reached the server, so the tap on lucy's
				// button sent one request and no undo.
				Assert.Single (app.Server.Calls, c => c.StartsWith ("/mimi/user/addFollow") || c.StartsWith ("/mimi/user/delFollow"));
				// The phone-keyed contact's button opens an SMS composer to that number, with an
				// invitation naming the sender's Mimi id.
				Assert.Contains ("SMS composer to 13800138004: 我的淘密号:marbury，", screen);
				// After the filter and the drag, the list ends with one row named by its phone
				// number. "\r" is removed so that the check passes with either line ending.
				Assert.EndsWith ("> show _Parent\n_Parent\n  13800138005\n    _head\n    _name \"Liu Yang\"\n    _number \"13800138005\"\n    _BtnFuc\n> quit\n", screen.Replace ("\r", ""));
			}
		}

		/// Opens a field's page from my profile, types the new value and saves it.
		static string[] Edit (string field, string value)
		{
			// The field name builds both the On<field>Clicked handler and the page path (its input
			// under UTransform, its USaveBtn), so it has to match both.
			return new[] { "call SelfUserInfoManager.On" + field + "Clicked", "wait", "type " + Pager + field + "/UTransform/Input " + value, "tap " + Pager + field + "/USaveBtn", "wait 2" };
		}

		[Fact]
		public void MyProfileEditsShowAtOnceAndAfterARestart ()
		{
			using (var app = new AppSession ()) {
				// The Me tab and then customer info open the UserInfo page. The restart check
				// reuses these steps.
				string[] open = { "tap Main/Me", "wait 2", "call MePage.OnCustomerInfo", "wait 2" };
				// Four text fields are saved. Then sex option 2 is picked, and a new head is
				// chosen through the more button's album option.
				string screen = app.Run (As ("marbury", "marbury199", open.Concat (Edit ("NickName", "小马")).Concat (Edit ("Age", "40")).Concat (Edit ("Email", "ma@example.com"))
					.Concat (Edit ("Signature", "新签名")).Concat (new[] { "call SelfUserInfoManager.OnSexClicked", "wait", "tap " + Pager + "Sex/UTransform/2", "wait 2",
					"call SelfUserInfoManager.OnHeadClicked", "wait 2", "call TranUserInfo.OnMoreBtnClicked", "wait", "tap 从相册选择", "wait 3", "pages", "show UserInfo" }).ToArray ()));
				// The expected run of profile labels. Sex "2" is shown as 女.
				string shown = "nickname \"小马\"\n  mimi \"marbury\"\n  age \"40\"\n  email \"ma@example.com\"\n  info \"新签名\"\n  sex \"女\"";
				// Only Me > UserInfo is still stacked, so each save popped its field page.
				Assert.Contains ("> pages\nMe > UserInfo\n", screen);
				Assert.Contains (shown, screen);
				MimiServer.User me = app.Server.Data.FindUser (199);
				Assert.Equal (new[] { "小马", "40", "ma@example.com", "新签名", "2" }, new[] { me.Nickname, me.Age, me.Email, me.Profiles, me.Sex });
				// The head is a fresh upload: a URL on the head host, not the default per-id name,
				// whose host plus path is a key in the server's Media store.
				Assert.StartsWith ("http://head.media-store.example/", me.Head);
				Assert.NotEqual ("http://head.media-store.example/199.mimi", me.Head);
				Assert.True (app.Server.Data.Media.ContainsKey (new System.Uri (me.Head).Host + new System.Uri (me.Head).AbsolutePath));
				// The local User row mirrors the server for sex, age, email and head.
				Assert.Equal ("2|40|ma@example.com|" + me.Head, app.Sql ("select sex, age, email, head from User where id=199"));
				Assert.Contains (shown, app.Run (new[] { "wait 6" }.Concat (open).Concat (new[] { "show UserInfo" }).ToArray ()));
			}
		}

		[Fact]
		public void RemarkOnAFriendShowsInsteadOfTheNickname ()
		{
			using (var app = new AppSession ()) {
				AddLucy (app);
				// Marbury already follows lucy, so her page offers FunctionBtn and, through
				// OtherManager, the remark page.
				app.Server.Data.Follows.Add (new MimiServer.Follow { Id = app.Server.Data.NewId (), UserId = 199, FriendId = 300 });
				string screen = app.Run (As ("marbury", "marbury199", ToSearch.Concat (Search ("lucy")).Concat (new[] { "tap " + Pager + "SearchFriend/Parent/300", "wait 2", "show FunctionBtn",
					"call OtherManager.OnAddRemarksBtnClicked", "wait", "type " + Pager + "Remarks/RContent 小露", "tap " + Pager + "Remarks/RSaveBtn", "wait 2", "pages", "show OtherPeople" }).ToArray ()));
				Assert.Contains ("> show FunctionBtn\nFunctionBtn\n", screen);
				// The page stack ends with SearchFriend > OtherPeople after saving, so the remark
				// page was popped.
				Assert.Contains ("SearchFriend > OtherPeople\n", screen);
				// The username label keeps the nickname while the remarks label shows the new
				// remark.
				Assert.Contains ("_UserNameLab \"露西\"\n  _RemarksLab \"小露\"", screen);
				Assert.Equal ("小露", app.Server.Data.RemarkOf (199, 300));
				// The local friendRemark column holds the remark percent-encoded as UTF-8 bytes.
				Assert.Equal ("1|%E5%B0%8F%E9%9C%B2", app.Sql ("select Relationship, friendRemark from FriendShip where User=199 and Friend=300"));
				screen = app.Run ("wait 6", "tap MainManagerController/Common/BtnFriend", "wait 2", "tap " + Pager + "Friend/_ToggleS/Follows", "wait 2", "show FollowsPanel");
				// On the follows list the remark replaces the nickname.
				Assert.Contains ("_NickName \"小露\"", screen);
			}
		}

		[Fact]
		public void NearbyUsersAfterConsentShowTheirDistanceAndMyLocationClears ()
		{
			using (var app = new AppSession ()) {
				AddLucy (app);
				var data = app.Server.Data;
				data.Users.Add (new MimiServer.User { Id = 301, Username = "tom", Nickname = "汤姆" });
				// the positions their phones reported (the player's phone stands at 22.543099,114.057868)
				data.Positions [300] = new[] { 22.548, 114.058 };
				data.Positions [301] = new[] { 22.543099, 114.047868 };
				data.Positions [298] = new[] { 22.5431, 114.0579 }; // a user no longer on Mimi, the nearest
				string cards = Pager + "UserRecommendation/ItemParent/";
				string screen = app.Run (As ("marbury", "marbury199", "tap Main/Discovery", "wait 3", "tap BtnUser", "wait", "show DialogBox(Clone)", "call DialogBox.OnConfirmBtnClicked", "wait 3", "pages",
					"show " + cards + "300", "show " + cards + "301"));
				Assert.Contains ("推荐附近的用户需要获取您的位置", screen);
				// Lucy sits about 0.0049 degrees of latitude north of the phone, which is about
				// 545 m.
				Assert.Contains ("_Lab_Name \"露西\"\n  _Lab_Signature \"hi\"\n  _Lab_Distance \"545m\"", screen);
				// Tom sits 0.01 degrees of longitude west at latitude 22.54, about 111 km × 0.924
				// × 0.01 ≈ 1027 m. He has no Profiles, so no signature line comes between his name
				// and his distance.
				Assert.Contains ("_Lab_Name \"汤姆\"\n  _Lab_Distance \"1027m\"", screen);
				Assert.Contains ("> pages\nDiscovery > UserRecommendation\n", screen);
				// The consent from the dialog is kept per user in the GPSJurisdiction<id>
				// preference.
				Assert.Equal ("1", app.PlayerPref ("GPSJurisdiction199"));
				// Tom no longer reports a position, so he is absent from the next list.
				data.Positions.Remove (301);
				// Clearing the location from the function menu pops back to Discovery and removes
				// marbury's own entry from the server's positions.
				screen = app.Run ("wait 6", "tap Main/Discovery", "wait 3", "tap BtnUser", "wait 3", "show " + cards + "301", "call RecommendUser.OnFunctionBtnClicked", "call RecommendUser.On_ClearGPSBtn_Clicked", "wait 2", "pages");
				Assert.Contains ("No object " + cards + "301", screen);
				Assert.Contains ("> pages\nDiscovery\n", screen);
				Assert.DoesNotContain (199L, data.Positions.Keys);
			}
		}

		[Fact]
		public void NewFriendDotsClearOnTheNewFriendsButtonTheMessageDotStays ()
		{
			using (var app = new AppSession ()) {
				// top holds the top bar's controls; friends is the new-friends row on the Friend
				// page.
				string top = "MainManagerController/Common/", friends = Pager + "Friend/NewFriends";
				// what a push of a new follower and of a message sets
				string screen = app.Run (As ("marbury", "marbury199", "call MasterPage.AddPushTips NewFriend", "call MasterPage.AddPushTips Message", "show " + top + "BtnFriend",
					"tap MainManagerController/Common/BtnFriend", "wait 2", "show " + friends, "tap " + friends + "/NewFriendsBtn", "show " + friends, "tap " + top + "BtnReturn", "wait", "show " + top + "BtnFriend", "show " + top + "_Tail/ButtonPanel/Main/Message"));
				// shows[0] is the top bar button after the pushes, shows[1] and shows[2] are the
				// new-friends row before and after its button is tapped, and shows[3] and shows[4]
				// are the friend button and the message tab after returning.
				string[] shows = screen.Split ("> show ").Skip (1).ToArray ();
				Assert.Contains ("BtnFriend\n  Reminder", shows [0]);
				Assert.Contains ("NewFriendsBtn\n    Reminder", shows [1]);
				// Tapping the new-friends button clears its own dot.
				Assert.DoesNotContain ("Reminder", shows [2]);
				// The top bar dot is cleared as well once the page is left.
				Assert.DoesNotContain ("Reminder", shows [3]);
				// The message tab's dot is separate and stays.
				Assert.Contains ("Message\n  Reminder", shows [4]);
			}
		}
	}
}
