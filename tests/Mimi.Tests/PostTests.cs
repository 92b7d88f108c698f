using System;
using System.Linq;
using MimiServer;
using Xunit;

namespace Mimi.Tests
{
	public class PostTests
	{
		const string Feed = "MainManagerController/Pager/Home/ScrollView/Grid/_ScrollListObj/MiMi/";
		const string Card = "MainManagerController/Pager/Details/Parent/";

		static Post AddPost (Store data, long user, string title, DateTime time)
		{
			long id = data.NewId ();
			var p = new Post { Id = id, DynamicId = id, UserId = user, Title = title, CreateTime = time,
				Content = "http://other.media-store.example/seed/199-1.xml", DiscernImg = "http://discernimg.media-store.example/seed/199-1.png" };
			data.Posts.Add (p);
			return p;
		}

		static int At (string screen, string text)
		{
			int i = screen.IndexOf (text);
			Assert.True (i >= 0, text + " is not on the screen");
			return i;
		}

		[Fact]
		public void HomeFeedShowsMineAndFollowedNewestFirstPullsOlderAndFallsBackToTheCache ()
		{
			using (var app = new AppSession ()) {
				Store data = app.Server.Data;
				data.Follows.Add (new Follow { Id = data.NewId (), UserId = 199, FriendId = 200 });
				for (int i = 1; i <= 20; i++) {
					AddPost (data, 199, "p" + i + "帖", new DateTime (2016, 6, 1).AddDays (i));
				}
				string screen = app.Run (AppSession.LoggedIn ("show " + Feed, "call HomeMimiController.PullUp", "wait 2", "call HomeMimiController.PullDown", "wait 2", "show " + Feed));
				string first = screen.Substring (0, screen.IndexOf ("PullUp"));
				Assert.Contains ("p1帖", first);
				Assert.DoesNotContain ("密密官方活动", first);
				screen = screen.Substring (first.Length);
				Assert.True (At (screen, "p20帖") < At (screen, "p1帖") && At (screen, "p1帖") < At (screen, "密密官方活动"));
				Assert.True (At (screen, "密密官方活动") < At (screen, "北京，我来了") && At (screen, "北京，我来了") < At (screen, "大家好，我是马布里！"));
				Assert.Single (screen.Split ("p20帖").Skip (1));
				app.Server.Dispose ();
				Assert.Contains ("密密官方活动", app.Run ("wait 6", "show " + Feed));
			}
		}

		[Fact]
		public void DetailsListPagedCommentsLikesAndForwards ()
		{
			using (var app = new AppSession ()) {
				Store data = app.Server.Data;
				for (int i = 1; i <= 12; i++) {
					data.Comments.Add (new Comment { Id = data.NewId (), PostId = 501, UserId = 200, Content = "评" + i + "条", CreateTime = DateTime.Now });
				}
				data.Likes.Add (new MimiServer.Like { Id = data.NewId (), PostId = 501, UserId = 201, CreateTime = DateTime.Now });
				Post forward = AddPost (data, 200, "转给大家", DateTime.Now);
				forward.ForwardId = 501;
				string screen = app.Run (AppSession.LoggedIn ("call MimiItem.MimiItem_Review", "wait 3", "show RManager", "call DNewsManager.PullUp", "wait 2", "show RManager",
					"tap " + Card + "501/_BottomActionTran/Praise", "wait 2", "show PManager", "tap " + Card + "501/_BottomActionTran/Forward", "wait 2", "show FManager"));
				string first = screen.Substring (0, screen.IndexOf ("PullUp"));
				Assert.Contains ("评12条", first);
				Assert.DoesNotContain ("评2条", first);
				Assert.Contains ("评1条", screen.Substring (first.Length));
				Assert.Contains ("密密商城", screen.Substring (screen.IndexOf ("show PManager")));
				Assert.Contains ("转给大家", screen.Substring (screen.IndexOf ("show FManager")));
			}
		}

		[Fact]
		public void LikeAndUnlikeChangeTheCountOnTheCardAndTheServer ()
		{
			using (var app = new AppSession ()) {
				app.Server.Data.Follows.Add (new Follow { Id = app.Server.Data.NewId (), UserId = 199, FriendId = 200 });
				string praise = Feed + "502/_BottomActionTran/Praise";
				string screen = app.Run (AppSession.LoggedIn ("tap " + praise, "show " + praise, "wait 6"));
				Assert.Contains ("Label \"1\"", screen.Substring (screen.IndexOf ("show " + praise)));
				Assert.Contains (app.Server.Data.Likes, l => l.PostId == 502 && l.UserId == 199);
				// in the details the likes tab lists mine (kept in the local news); unliking there removes both
				screen = app.Run ("wait 6", "call MimiItem.MimiItem_Review", "wait 3", "tap " + Card + "502/_BottomActionTran/Praise", "wait 2", "tap btnPraise", "wait 6", "show " + Card + "502/_BottomActionTran/Praise");
				Assert.Contains ("Label \"0\"", screen.Substring (screen.LastIndexOf ("show ")));
				Assert.DoesNotContain (app.Server.Data.Likes, l => l.PostId == 502);
				Assert.Equal ("0", app.Sql ("SELECT count(*) FROM News WHERE type = 'Praise'"));
			}
		}

		[Fact]
		public void CommentRaisesTheCountAndIsListedInDetails ()
		{
			using (var app = new AppSession ()) {
				string screen = app.Run (AppSession.LoggedIn ("tap " + Feed + "501/_BottomActionTran/Review", "wait", "type _ContentInput 写得好", "tap _SubmitBtn", "wait 2",
					"pages", "show " + Feed + "501/_BottomActionTran/Review", "call MimiItem.MimiItem_Review", "wait 3", "show RManager"));
				Assert.Contains ("> pages\nHome\n", screen);
				Assert.Contains ("Label \"1\"", screen.Substring (screen.IndexOf ("show " + Feed)));
				Assert.Contains ("写得好", screen.Substring (screen.IndexOf ("show RManager")));
				Assert.Contains (app.Server.Data.Comments, c => c.PostId == 501 && c.UserId == 199 && c.Content == "写得好");
			}
		}

		[Fact]
		public void CollectReportAndDeleteFromTheMoreMenu ()
		{
			using (var app = new AppSession ()) {
				Store data = app.Server.Data;
				data.Follows.Add (new Follow { Id = data.NewId (), UserId = 199, FriendId = 200 });
				// the newest card is the official's (502), then mine (501)
				app.Run (AppSession.LoggedIn ("call MimiItem.MimiItem_GetMore", "wait", "tap 收藏", "wait", "call MimiItem.MimiItem_GetMore", "wait", "tap 举报", "wait"));
				Assert.Contains (data.Favorites, f => f.UserId == 199 && f.PostId == 502);
				Assert.Contains (data.Reports, r => r.UserId == 199 && r.PostId == 502);
				// without the official's posts, mine (501) is the newest card
				data.Follows.Clear ();
				string screen = app.Run ("wait 6", "call MimiItem.MimiItem_GetMore", "wait", "tap 删除", "wait", "call DialogBox.OnConfirmBtnClicked", "wait 2", "show " + Feed);
				Assert.DoesNotContain ("北京，我来了", screen.Substring (screen.IndexOf ("show ")));
				Assert.True (data.Posts.Single (p => p.Id == 501).Deleted);
				Assert.Equal ("0", app.Sql ("SELECT status FROM Mimi WHERE ID = 501"));
			}
		}

		[Fact]
		public void ForwardWithAFriendStandsInHomeAndCountsOnTheOriginal ()
		{
			using (var app = new AppSession ()) {
				Store data = app.Server.Data;
				data.Follows.Add (new Follow { Id = data.NewId (), UserId = 199, FriendId = 201 });
				string screen = app.Run (AppSession.LoggedIn ("tap " + Feed + "500/_BottomActionTran/Forward", "wait", "type _ContentInput 转发一下", "call ForwardController.OnRemindBtnClicked", "wait 2",
					"tap MainManagerController/Pager/Remind/Parent/201/_SelectedToggle", "call Remind.OnSubmitBtnClicked", "wait", "tap MainManagerController/Pager/Forward/_SubmitBtn", "wait 3",
					"pages", "show " + Feed));
				Post forward = data.Posts.Single (p => p.ForwardId == 500);
				Assert.Equal (new[] { "Forward_mimi", "大家好，我是马布里！", "201" }, new[] { forward.Type, forward.ForwordTitle, string.Join (",", forward.Remind) });
				screen = screen.Substring (screen.IndexOf ("> pages"));
				Assert.StartsWith ("> pages\nHome\n", screen);
				Assert.Contains ("转发一下[-][url=201]", screen);
				Assert.Contains ("@马布里[/b]:[-][/url][333333]大家好，我是马布里！", screen);
				Assert.Contains ("Forward\n        Label \"1\"", screen.Substring (screen.IndexOf ("  500\n")));
			}
		}

		[Fact]
		public void ShareFromDetailsSharesAndAddsTheSharePoints ()
		{
			using (var app = new AppSession ()) {
				app.Run (AppSession.LoggedIn ("call MimiItem.MimiItem_Review", "wait 3", "tap btnShare", "wait", "tap wechat", "wait 3"));
				Share share = Assert.Single (app.Server.Data.Shares);
				Assert.Equal (new[] { "北京，我来了", "http://discernimg.media-store.example/seed/199-2.png?imageView2/2/w/376", "Picture" }, new[] { share.Title, share.Video, share.Type });
				Assert.Contains (app.Server.Data.ScoreRecords, r => r.UserId == 199 && r.Obj == "Share");
			}
		}

		[Fact]
		public void MyPostsMyCollectionAndAnotherUsersPosts ()
		{
			using (var app = new AppSession ()) {
				Store data = app.Server.Data;
				for (int i = 1; i <= 12; i++) {
					AddPost (data, 199, "p" + i + "帖", new DateTime (2016, 6, 1).AddDays (i));
				}
				data.Favorites.Add (new Favorite { Id = data.NewId (), UserId = 199, PostId = 500 });
				data.Favorites.Add (new Favorite { Id = data.NewId (), UserId = 199, PostId = 502 });
				const string Me = "MainManagerController/Pager/Me/";
				string screen = app.Run (AppSession.LoggedIn ("tap Main/Me", "wait 2", "tap " + Me + "_ToggleS/MyMiMi", "call MimiScrollViewManager.OnDragFinished", "wait 2", "show " + Me + "MyMiMiPanel",
					// the list asks twice at once (opened, then pulled): each favourite is shown once
					"tap " + Me + "_ToggleS/MyCollection", "call MimiScrollViewManager.OnDragFinished", "wait 2", "show " + Me + "MyCollectionPanel",
					"call MimiItem.MimiItem_GetMore", "wait", "tap 删除收藏", "wait 2", "call MimiItem.OnShowUserInfo 密密官方 200", "wait 3", "show OtherPeople"));
				string mine = screen.Substring (screen.IndexOf ("show " + Me + "MyMiMiPanel"));
				Assert.True (At (mine, "p12帖") < At (mine, "p3帖"));
				Assert.DoesNotContain ("p2帖", mine.Substring (0, mine.IndexOf ("> tap")));
				string favourites = screen.Substring (screen.IndexOf ("show " + Me + "MyCollectionPanel"));
				favourites = favourites.Substring (0, favourites.IndexOf ("> call"));
				Assert.Single (favourites.Split ("密密官方活动").Skip (1));
				Assert.Contains ("大家好，我是马布里！", favourites);
				Assert.Equal (500, Assert.Single (data.Favorites).PostId);
				Assert.Contains ("密密官方活动", screen.Substring (screen.IndexOf ("show OtherPeople")));
			}
		}

		/// Publishes a travel video (mimi_Camera: the marker is the camera's first frame) with that title and the phone's place, mentioning 201 when asked.
		static string[] Publish (string title, bool mention)
		{
			return new[] { "tap Main/Mimi", "wait", "tap mimi_Camera", "wait 3", "call RStep2.On_BtnRecordVideo_Press", "wait 1", "call RStep2.On_BtnRecordVideo_Release", "wait 2",
				"tap Release/_Btn_Next", "wait", "tap Release/_Btn_Next", "wait", "type Release/step3/_TitleInput " + title, "tap Release/step3/_Btn_Address", "wait" }
				.Concat (mention ? new[] { "tap Release/step3/_Btn_Remind", "wait 3", "tap Release/step3_1/_Remind/Parent/201/_SelectedToggle", "call Remind.OnSubmitBtnClicked", "wait" } : new string[0])
				.Concat (new[] { "tap Release/step3/_Btn_Release", "wait 8" }).ToArray ();
		}

		[Fact]
		public void PublishAVideoWithAFriendAndAPlaceStandsAtTheTopOfHome ()
		{
			using (var app = new AppSession ()) {
				Store data = app.Server.Data;
				data.Follows.Add (new Follow { Id = data.NewId (), UserId = 199, FriendId = 201 });
				string screen = app.Run (AppSession.LoggedIn (Publish ("我的新帖", true).Concat (new[] { "scene", "show " + Feed }).ToArray ()));
				Post post = data.Posts.Single (p => p.Title == "我的新帖");
				Assert.Equal (new[] { "mimi_Camera", "201", "GPS-22.543099,114.057868", "114.057868" }, new[] { post.Type, string.Join (",", post.Remind), post.Address, post.Longitude });
				Assert.StartsWith ("http://discernimg.media-store.example/", post.DiscernImg);
				// the content description lists the video uploaded to the video host
				string xml = System.Text.Encoding.UTF8.GetString (data.Media [Store.MediaKey (new Uri (post.Content))]);
				Assert.Matches ("<type>Video</type>\\s*<content>http://video.media-store.example/", xml);
				Assert.Contains ("> scene\nMain\n", screen);
				Assert.Contains ("我的新帖[-][url=201]", screen);
				Assert.Equal ("0", app.Sql ("SELECT count(*) FROM UploadingMimi"));
				Assert.Equal ("1", app.Sql ("SELECT count(*) FROM Mimi WHERE ID = " + post.Id));
			}
		}

		[Fact]
		public void PublishAMarkerPostWithAModelStandsAtTheTopOfHomeAndShowsTheModelInAR ()
		{
			using (var app = new AppSession ()) {
				Store data = app.Server.Data;
				// step 1 the camera's marker, step 2 the cat model (downloaded, then chosen), its preview, the marker, the title
				app.Settings ["MIMI_CAMERA"] = ARTests.DetailedPicture (app.DataPath);
				const string Unit = "tap Release/step2_3/_Model_Sup/_UnitParent/1/1_11";
				string screen = app.Run (AppSession.LoggedIn ("tap Main/Mimi", "wait", "tap normal", "wait 3", "tap Release/step1/_Btn_Capture", "wait 2", "tap Release/_Btn_Next", "wait 2",
					"call RStep2.On_BtnModel_Clicked", "wait 3", "tap Release/step2_3/_Model_Sup/_ClassParent/1", "wait 3", Unit, "wait 3", Unit, "wait 3", "tap Release/_Btn_Next", "wait 3",
					"call RStep2_4.OnFinished", "wait 2", "tap Release/_Btn_Next", "wait 2", "type Release/step3/_TitleInput 我的猫", "tap Release/step3/_Btn_Release", "wait 8", "scene", "show " + Feed));
				Post post = data.Posts.Single (p => p.Title == "我的猫");
				Assert.Equal ("mimi", post.Type);
				Assert.True (data.Media.ContainsKey (Store.MediaKey (new Uri (post.DiscernImg))) && post.DiscernImg.StartsWith ("http://discernimg.media-store.example/"));
				string xml = System.Text.Encoding.UTF8.GetString (data.Media [Store.MediaKey (new Uri (post.Content))]);
				Assert.Matches ("<type>Model</type>\\s*<content>1#11#cat</content>", xml);
				Assert.Contains ("> scene\nMain\n", screen);
				Assert.Contains ("我的猫", screen.Substring (screen.IndexOf ("show " + Feed)));
				// the next start: the post is the first card; opened in AR its model is fetched by id and shown on the marker
				System.IO.File.Delete (System.IO.Path.Combine (app.DataPath, "mimi/Model/model/1/11_v1mod.mimi"));
				screen = app.Run ("wait 6", "show " + Feed, "tap " + Feed + post.Id + "/_MarkerTexTran/0", "wait 3", "track 0", "wait 3", "show ARObj/TargetObj");
				Assert.Contains ("> show " + Feed + "\nMiMi\n  " + post.Id + "\n", screen);
				Assert.Contains ("TargetObj\n  0\n    Model\n", screen);
				Assert.Contains (app.Server.Calls, c => c.Contains ("queryModelsById"));
				Assert.True (System.IO.File.Exists (System.IO.Path.Combine (app.DataPath, "mimi/Model/model/1/11_v1mod.mimi")));
			}
		}

		[Fact]
		public void FailedUploadsAreListedResentAndDeleted ()
		{
			using (var app = new AppSession ()) {
				app.Run (AppSession.LoggedIn ());
				// the server refuses the post (the session's token is no longer valid): both stay unsent
				MimiServer.User me = app.Server.Data.FindUser (199);
				var tokens = me.Tokens.ToList ();
				me.Tokens.Clear ();
				app.Run (new[] { "wait 6" }.Concat (Publish ("第一帖", false)).Concat (Publish ("第二帖", false)).ToArray ());
				Assert.Equal ("2", app.Sql ("SELECT count(*) FROM UploadingMimi"));
				me.Tokens.AddRange (tokens);
				string screen = app.Run ("wait 6", "tap MainManagerController/Pager/Home/WarningTranObj", "wait", "pages", "show FailMimi",
					"call FailMimiItem.OnItemClicked", "wait", "tap 删除", "wait", "call DialogBox.OnConfirmBtnClicked", "wait",
					"call FailMimiItem.OnItemClicked", "wait", "tap 重新发送", "wait 8", "pages");
				Assert.Contains ("> pages\nHome > FailMimi\n", screen);
				string list = screen.Substring (screen.IndexOf ("show FailMimi"));
				Assert.Contains ("第一帖", list.Substring (0, list.IndexOf ("> call")));
				Assert.Contains ("第二帖", list.Substring (0, list.IndexOf ("> call")));
				Assert.EndsWith ("> pages\nHome\n> quit\n", screen.Replace ("\r", ""));
				Assert.Single (app.Server.Data.Posts, p => p.Title == "第一帖" || p.Title == "第二帖");
				Assert.Equal ("0", app.Sql ("SELECT count(*) FROM UploadingMimi"));
			}
		}

		[Fact]
		public void APostDeletedBeforeItsDetailsOpenShowsItsTipAndGoesBack ()
		{
			using (var app = new AppSession ()) {
				app.Server.Data.Posts.Single (p => p.Id == 502).Deleted = true;
				// the radar map still shows the official's post; the user taps it
				string screen = app.Run (AppSession.LoggedIn ("tap Main/Discovery", "wait 2", "call DiscoveryPage.On_RadarBtn_Clicked", "wait 3", "call LBSPlugin.PickMimi 502", "wait 0.5",
					"pages", "show TipUI(Clone)", "wait 2", "pages"));
				Assert.Contains ("> pages\nDiscovery > MiRadar > Details\n> show TipUI(Clone)\nTipUI(Clone)\n  _TipText \"该咪咪已被删除\"", screen);
				Assert.Contains ("> wait 2\n> pages\nDiscovery > MiRadar\n", screen);
			}
		}
	}
}
