/*
 * Covers the post features: the home feed, the details tabs, likes, comments, the more menu,
 * forwarding, sharing, user post lists and collections, the publishing flows and the failed-upload
 * queue, online and from the cache. AddPost seeds posts into the server's Store. At returns the
 * position of text in a transcript and fails if the text is missing, so order checks compare two
 * positions. ToStep2, Release, PublishWithUnit and Publish build the publishing scripts, and
 * Content reads a published post's content description back from the Store's Media. Tests often
 * follow 200 to bring the official's posts into the feed, or dispose the server to force the
 * cached path.
 */
using System;
using System.Linq;
using MimiServer;
using Xunit;

namespace Mimi.Tests
{
	public class PostTests
	{
		/// <summary>
		/// Feed cards sit under this path, each named by its post id.
		/// </summary>
		const string Feed = "MainManagerController/Pager/Home/ScrollView/Grid/_ScrollListObj/MiMi/";
		/// <summary>
		/// Cards on the details page, each named by its post id.
		/// </summary>
		const string Card = "MainManagerController/Pager/Details/Parent/";

		static Post AddPost (Store data, long user, string title, DateTime time)
		{
			// The new id doubles as DynamicId. The content and discern image reuse seeded media
			// URLs, so the post has media to build a card from.
			long id = data.NewId ();
			var p = new Post { Id = id, DynamicId = id, UserId = user, Title = title, CreateTime = time,
				Content = "http://other.media-store.example/seed/199-1.xml", DiscernImg = "http://discernimg.media-store.example/seed/199-1.png" };
			data.Posts.Add (p);
			return p;
		}

		static int At (string screen, string text)
		{
			// IndexOf gives -1 for missing text, which would make an order comparison pass or fail
			// by accident, so missing text fails here.
			int i = screen.IndexOf (text);
			Assert.True (i >= 0, text + " is not on the screen");
			return i;
		}

		[Fact]
		public void HomeFeedShowsMineAndFollowedNewestFirstPullsOlderAndFallsBackToTheCache ()
		{
			using (var app = new AppSession ()) {
				Store data = app.Server.Data;
				// Following 200 adds the official's posts to marbury's feed.
				data.Follows.Add (new Follow { Id = data.NewId (), UserId = 199, FriendId = 200 });
				// Twenty posts one day apart: p1 is the oldest and p20 the newest.
				for (int i = 1; i <= 20; i++) {
					AddPost (data, 199, "p" + i + "帖", new DateTime (2016, 6, 1).AddDays (i));
				}
				string screen = app.Run (AppSession.LoggedIn ("show " + Feed, "call HomeMimiController.PullUp", "wait 2", "call HomeMimiController.PullDown", "wait 2", "show " + Feed));
				// The transcript before the PullUp call, that is, the login and the first show of
				// the feed.
				string first = screen.Substring (0, screen.IndexOf ("PullUp"));
				Assert.Contains ("p1帖", first);
				Assert.DoesNotContain ("密密官方活动", first);
				screen = screen.Substring (first.Length);
				// After pulling, the order is newest first: p20, p1, then the official's activity
				// post, then the two seeded posts.
				Assert.True (At (screen, "p20帖") < At (screen, "p1帖") && At (screen, "p1帖") < At (screen, "密密官方活动"));
				Assert.True (At (screen, "密密官方活动") < At (screen, "北京，我来了") && At (screen, "北京，我来了") < At (screen, "大家好，我是马布里！"));
				// p20 appears once, so the pull down did not duplicate cards.
				Assert.Single (screen.Split ("p20帖").Skip (1));
				app.Server.Dispose ();
				// With the server gone, the feed is filled from the cache.
				Assert.Contains ("密密官方活动", app.Run ("wait 6", "show " + Feed));
			}
		}

		[Fact]
		public void DetailsListPagedCommentsLikesAndForwards ()
		{
			using (var app = new AppSession ()) {
				Store data = app.Server.Data;
				// Twelve comments, 评1条 the first added. The first page holds 评12条 down to 评3条,
				// which is ten.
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
				// "评2条" is not a substring of "评12条", so this checks that the second-oldest
				// comment is not on the first page.
				Assert.DoesNotContain ("评2条", first);
				Assert.Contains ("评1条", screen.Substring (first.Length));
				// The likes tab lists the user who liked the post (201).
				Assert.Contains ("密密商城", screen.Substring (screen.IndexOf ("show PManager")));
				// The forwards tab lists the forward seeded above, because its ForwardId is 501.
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
				// The card's praise label reads 1 right after the tap.
				Assert.Contains ("Label \"1\"", screen.Substring (screen.IndexOf ("show " + praise)));
				Assert.Contains (app.Server.Data.Likes, l => l.PostId == 502 && l.UserId == 199);
				// in the details the likes tab lists mine (kept in the local news); unliking there removes both
				screen = app.Run ("wait 6", "call MimiItem.MimiItem_Review", "wait 3", "tap " + Card + "502/_BottomActionTran/Praise", "wait 2", "tap btnPraise", "wait 6", "show " + Card + "502/_BottomActionTran/Praise");
				// LastIndexOf picks the final show, the card after unliking.
				Assert.Contains ("Label \"0\"", screen.Substring (screen.LastIndexOf ("show ")));
				Assert.DoesNotContain (app.Server.Data.Likes, l => l.PostId == 502);
				// The local News table has no Praise rows left.
				Assert.Equal ("0", app.Sql ("SELECT count(*) FROM News WHERE type = 'Praise'"));
			}
		}

		[Fact]
		public void CommentRaisesTheCountAndIsListedInDetails ()
		{
			using (var app = new AppSession ()) {
				string screen = app.Run (AppSession.LoggedIn ("tap " + Feed + "501/_BottomActionTran/Review", "wait", "type _ContentInput 写得好", "tap _SubmitBtn", "wait 2",
					"pages", "show " + Feed + "501/_BottomActionTran/Review", "call MimiItem.MimiItem_Review", "wait 3", "show RManager"));
				// Submitting the comment pops its page, leaving only Home.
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
				// The local Mimi row has status 0 while the server marks the post as deleted.
				Assert.Equal ("0", app.Sql ("SELECT status FROM Mimi WHERE ID = 501"));
			}
		}

		[Fact]
		public void ForwardWithAFriendStandsInHomeAndCountsOnTheOriginal ()
		{
			using (var app = new AppSession ()) {
				Store data = app.Server.Data;
				data.Follows.Add (new Follow { Id = data.NewId (), UserId = 199, FriendId = 201 });
				// Forwards post 500 with text, mentions friend 201 through the remind page, and
				// submits.
				string screen = app.Run (AppSession.LoggedIn ("tap " + Feed + "500/_BottomActionTran/Forward", "wait", "type _ContentInput 转发一下", "call ForwardController.OnRemindBtnClicked", "wait 2",
					"tap MainManagerController/Pager/Remind/Parent/201/_SelectedToggle", "call Remind.OnSubmitBtnClicked", "wait", "tap MainManagerController/Pager/Forward/_SubmitBtn", "wait 3",
					"pages", "show " + Feed));
				Post forward = data.Posts.Single (p => p.ForwardId == 500);
				// The forward stores its type, the original's title (ForwordTitle) and the ids of
				// the mentioned users.
				Assert.Equal (new[] { "Forward_mimi", "大家好，我是马布里！", "201" }, new[] { forward.Type, forward.ForwordTitle, string.Join (",", forward.Remind) });
				screen = screen.Substring (screen.IndexOf ("> pages"));
				Assert.StartsWith ("> pages\nHome\n", screen);
				// The card text is followed by a url link to 201, and the original's author and
				// title follow in color markup.
				Assert.Contains ("转发一下[-][url=201]", screen);
				Assert.Contains ("@马布里[/b]:[-][/url][333333]大家好，我是马布里！", screen);
				// Searching for "  500\n" finds the original's card by its indented id; its
				// Forward count is now 1.
				Assert.Contains ("Forward\n        Label \"1\"", screen.Substring (screen.IndexOf ("  500\n")));
			}
		}

		[Fact]
		public void ShareFromDetailsSharesAndAddsTheSharePoints ()
		{
			using (var app = new AppSession ()) {
				// Sharing from the details page to WeChat records a share on the server.
				app.Run (AppSession.LoggedIn ("call MimiItem.MimiItem_Review", "wait 3", "tap btnShare", "wait", "tap wechat", "wait 3"));
				Share share = Assert.Single (app.Server.Data.Shares);
				// The share's Video holds the discern image URL with an image size suffix, and
				// Type is "Picture".
				Assert.Equal (new[] { "北京，我来了", "http://discernimg.media-store.example/seed/199-2.png?imageView2/2/w/376", "Picture" }, new[] { share.Title, share.Video, share.Type });
				// The share also adds a score record whose Obj is "Share".
				Assert.Contains (app.Server.Data.ScoreRecords, r => r.UserId == 199 && r.Obj == "Share");
			}
		}

		[Fact]
		public void MyPostsMyCollectionAndAnotherUsersPosts ()
		{
			using (var app = new AppSession ()) {
				Store data = app.Server.Data;
				// Twelve of marbury's posts, a day apart, on top of his two seeded ones.
				for (int i = 1; i <= 12; i++) {
					AddPost (data, 199, "p" + i + "帖", new DateTime (2016, 6, 1).AddDays (i));
				}
				data.Favorites.Add (new Favorite { Id = data.NewId (), UserId = 199, PostId = 500 });
				data.Favorites.Add (new Favorite { Id = data.NewId (), UserId = 199, PostId = 502 });
				const string Me = "MainManagerController/Pager/Me/";
				// opened: my ten newest posts; pulled up: the older ones
				string screen = app.Run (AppSession.LoggedIn ("tap Main/Me", "wait 2", "show " + Me + "MyMiMiPanel", "drag " + Me + "MyMiMiPanel/ScrollView 10000", "wait 2", "show " + Me + "MyMiMiPanel",
					"tap " + Me + "_ToggleS/MyCollection", "wait 2", "show " + Me + "MyCollectionPanel",
					"call MimiItem.MimiItem_GetMore", "wait", "tap 删除收藏", "wait 2", "call MimiItem.OnShowUserInfo 密密官方 200", "wait 3", "show OtherPeople"));
				// mine[1] is the list when opened, and mine[2] the list after the drag pulled it
				// up.
				string[] mine = screen.Split ("show " + Me + "MyMiMiPanel");
				Assert.True (At (mine [1], "p12帖") < At (mine [1], "p3帖"));
				Assert.DoesNotContain ("p2帖", mine [1]);
				// The mine[2] slice is cut at the next command, so only that show's output is
				// checked.
				Assert.Contains ("p2帖", mine [2].Substring (0, mine [2].IndexOf ("> tap")));
				// The collection's show, cut at the next call command.
				string favourites = screen.Substring (screen.IndexOf ("show " + Me + "MyCollectionPanel"));
				favourites = favourites.Substring (0, favourites.IndexOf ("> call"));
				// The official's post is listed once beside the favourite post 500.
				Assert.Single (favourites.Split ("密密官方活动").Skip (1));
				Assert.Contains ("大家好，我是马布里！", favourites);
				// 删除收藏 acted on the newest card, 502, leaving only 500.
				Assert.Equal (500, Assert.Single (data.Favorites).PostId);
				// OnShowUserInfo opens user 200's page, which lists the official's posts.
				Assert.Contains ("密密官方活动", screen.Substring (screen.IndexOf ("show OtherPeople")));
			}
		}

		[Fact]
		public void MyPostsAndMyCollectionShowTheCachedOnesOffline ()
		{
			using (var app = new AppSession ()) {
				app.Server.Data.Favorites.Add (new Favorite { Id = app.Server.Data.NewId (), UserId = 199, PostId = 502 });
				const string Me = "MainManagerController/Pager/Me/";
				string[] open = { "tap Main/Me", "wait 2", "show " + Me + "MyMiMiPanel", "tap " + Me + "_ToggleS/MyCollection", "wait 2", "show " + Me + "MyCollectionPanel" };
				// The first run, online, fills the cache for both lists.
				app.Run (AppSession.LoggedIn (open));
				app.Server.Dispose ();
				// Split without Skip: shows[1] is My posts and shows[2] My collection, both read
				// from the cache.
				string[] shows = app.Run (new[] { "wait 6" }.Concat (open).ToArray ()).Split ("> show ");
				Assert.Contains ("北京，我来了", shows [1]);
				Assert.Contains ("密密官方活动", shows [2]);
			}
		}

		[Fact]
		public void MyCollectionOfflinePullsUpTheOnesJustBeforeTheOldestShown ()
		{
			using (var app = new AppSession ()) {
				Store data = app.Server.Data;
				// Each favourite is a new post of user 200 named f1藏 to f25藏, with f25 the newest.
				for (int i = 1; i <= 25; i++) {
					data.Favorites.Add (new Favorite { Id = data.NewId (), UserId = 199, PostId = AddPost (data, 200, "f" + i + "藏", new DateTime (2016, 6, 1).AddDays (i)).Id });
				}
				const string Me = "MainManagerController/Pager/Me/";
				string[] open = { "tap Main/Me", "wait 2", "tap " + Me + "_ToggleS/MyCollection", "wait 2", "drag " + Me + "MyCollectionPanel/ScrollView 10000", "wait 2" };
				// open.Skip(4) repeats the drag and its wait, so the collection is pulled up twice
				// online and all pages are cached.
				app.Run (AppSession.LoggedIn (open.Concat (open.Skip (4)).ToArray ()));
				app.Server.Dispose ();
				string screen = app.Run (new[] { "wait 6" }.Concat (open).Concat (new[] { "show " + Me + "MyCollectionPanel" }).ToArray ());
				// Offline, one pull after the first ten (f25 to f16) brings in the ones just
				// older, starting at f15, while f1 lies further down and stays off.
				Assert.Contains ("f15藏", screen);
				Assert.DoesNotContain ("f1藏", screen);
			}
		}

		/// The commands that take the camera's marker (step 1) to step 2 of a marker post.
		static readonly string[] ToStep2 = { "tap Main/Mimi", "wait", "tap normal", "wait 3", "tap Release/step1/_Btn_Capture", "wait 2", "tap Release/_Btn_Next", "wait 2" };

		/// The commands that give the post a title and publish it.
		static string[] Release (string title)
		{
			// Titles and releases the post, then "scene" shows which scene is active and the feed
			// is shown.
			return new[] { "type Release/step3/_TitleInput " + title, "tap Release/step3/_Btn_Release", "wait 8", "scene", "show " + Feed };
		}

		/// Publishes a marker post with unit 1_N of step 2's model library (downloaded, then chosen), previewed, then the marker and the title.
		static string[] PublishWithUnit (string unit, string title)
		{
			// The unit button is tapped twice, first to download the unit and then to choose it.
			string tap = "tap Release/step2_3/_Model_Sup/_UnitParent/1/1_" + unit;
			return AppSession.LoggedIn (ToStep2.Concat (new[] { "call RStep2.On_BtnModel_Clicked", "wait 3", "tap Release/step2_3/_Model_Sup/_ClassParent/1", "wait 3", tap, "wait 3", tap, "wait 3",
				"tap Release/_Btn_Next", "wait 3", "show Release/step2_4/_UIObjParent", "call RStep2_4.OnFinished", "wait 2", "tap Release/_Btn_Next", "wait 2" }).Concat (Release (title)).ToArray ());
		}

		/// The content description of a post, as uploaded.
		static string Content (Store data, Post post)
		{
			// Store.MediaKey turns the post's Content URL into its key in Media, and the bytes are
			// read as UTF-8 text.
			return System.Text.Encoding.UTF8.GetString (data.Media [Store.MediaKey (new Uri (post.Content))]);
		}

		/// Publishes a travel video (mimi_Camera: the marker is the camera's first frame) with that title and the phone's place, mentioning 201 when asked.
		static string[] Publish (string title, bool mention)
		{
			// Recording is a press and a release, after which two Next taps reach step 3. The
			// address button adds the phone's place, and the remind steps are added only when
			// mention is true.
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
				// Publishes while following 201 so that the remind list offers that user.
				string screen = app.Run (AppSession.LoggedIn (Publish ("我的新帖", true).Concat (new[] { "scene", "show " + Feed }).ToArray ()));
				Post post = data.Posts.Single (p => p.Title == "我的新帖");
				// The address is "GPS-" plus the phone's latitude and longitude, and Longitude is
				// kept apart.
				Assert.Equal (new[] { "mimi_Camera", "201", "GPS-22.543099,114.057868", "114.057868" }, new[] { post.Type, string.Join (",", post.Remind), post.Address, post.Longitude });
				Assert.StartsWith ("http://discernimg.media-store.example/", post.DiscernImg);
				// the content description lists the video uploaded to the video host
				Assert.Matches ("<type>Video</type>\\s*<content>http://video.media-store.example/", Content (data, post));
				Assert.Contains ("> scene\nMain\n", screen);
				Assert.Contains ("我的新帖[-][url=201]", screen);
				// A successful upload leaves no row in the local UploadingMimi queue and one row
				// in Mimi.
				Assert.Equal ("0", app.Sql ("SELECT count(*) FROM UploadingMimi"));
				Assert.Equal ("1", app.Sql ("SELECT count(*) FROM Mimi WHERE ID = " + post.Id));
			}
		}

		[Fact]
		public void PublishAMarkerPostWithAModelStandsAtTheTopOfHome ()
		{
			using (var app = new AppSession ()) {
				Store data = app.Server.Data;
				// The camera setting points at a detailed picture so the captured frame can serve
				// as the marker.
				app.Settings ["MIMI_CAMERA"] = ARTests.DetailedPicture (app.DataPath);
				string screen = app.Run (PublishWithUnit ("11", "我的猫"));
				Post post = data.Posts.Single (p => p.Title == "我的猫");
				Assert.Equal ("mimi", post.Type);
				Assert.True (data.Media.ContainsKey (Store.MediaKey (new Uri (post.DiscernImg))) && post.DiscernImg.StartsWith ("http://discernimg.media-store.example/"));
				// The content names unit 11 of class 1 with its model name.
				Assert.Matches ("<type>Model</type>\\s*<content>1#11#cat</content>", Content (data, post));
				Assert.Contains ("> scene\nMain\n", screen);
				// The new post is the first card under the feed.
				Assert.Contains ("> show " + Feed + "\nMiMi\n  " + post.Id + "\n", screen);
			}
		}

		[Fact]
		public void PublishACarveImageThatShowsOnTheMarkerInAR ()
		{
			using (var app = new AppSession ()) {
				app.Settings ["MIMI_CAMERA"] = ARTests.DetailedPicture (app.DataPath);
				string screen = app.Run (PublishWithUnit ("12", "我的贴纸"));
				Post post = app.Server.Data.Posts.Single (p => p.Title == "我的贴纸");
				// The carve image is placed on the step 2_4 preview.
				Assert.Contains ("_UIObjParent\n  carveImage(Clone)", screen);
				Assert.Matches ("<type>CarveImage</type>\\s*<content>1#12#heart</content>", Content (app.Server.Data, post));
				Assert.Contains ("> show " + Feed + "\nMiMi\n  " + post.Id + "\n", screen);
				// Tapping the card's marker image opens AR, and tracking target 0 shows the carve
				// image on it.
				screen = app.Run ("wait 6", "tap " + Feed + post.Id + "/_MarkerTexTran/0", "wait 3", "track 0", "wait 3", "show ARObj/TargetObj");
				Assert.Contains ("TargetObj\n  0\n    CarveImage\n", screen);
			}
		}

		[Fact]
		public void AStickerPickedOnThePhotoStandsOnItAndThePhotoPublishes ()
		{
			using (var app = new AppSession ()) {
				app.Settings ["MIMI_CAMERA"] = ARTests.DetailedPicture (app.DataPath);
				const string Stickers = "Release/step2_1/_Expression_Sup/", Sticker = "tap " + Stickers + "_UnitParent/4/4_41";
				string screen = app.Run (AppSession.LoggedIn (ToStep2.Concat (new[] { "call RStep2.On_BtnRecordVideo_Press", "call RStep2.On_BtnRecordVideo_Release", "wait 2",
					"call RStep2_1.On_BtnExpression_Clicked", "wait 3", "show " + Stickers + "_ClassParent", Sticker, "wait 3", Sticker, "wait 3", "show Release/step2_1/_PicturePreview",
					"tap Release/_Btn_Next", "wait 3", "tap Release/_Btn_Next", "wait 2" }).Concat (Release ("我的表情")).ToArray ()));
				// The stickers' class 4 is listed, and unit 41 is tapped twice, to download and
				// then to pick it.
				Assert.Contains ("_ClassParent\n  4 (", screen);
				Assert.Contains ("_UnitModelObjParent\n    ExpressionPreview(Clone)", screen);
				Assert.DoesNotContain ("Exception", screen);
				Post post = app.Server.Data.Posts.Single (p => p.Title == "我的表情");
				Assert.Matches ("<type>Picture</type>", Content (app.Server.Data, post));
			}
		}

		[Fact]
		public void FailedUploadsAreListedResentAndDeleted ()
		{
			using (var app = new AppSession ()) {
				// The first run only logs in and stores the session.
				app.Run (AppSession.LoggedIn ());
				// the server refuses the post (the session's token is no longer valid): both stay unsent
				MimiServer.User me = app.Server.Data.FindUser (199);
				var tokens = me.Tokens.ToList ();
				// Without tokens the server refuses the session, so both publishes stay in the
				// queue.
				me.Tokens.Clear ();
				app.Run (new[] { "wait 6" }.Concat (Publish ("第一帖", false)).Concat (Publish ("第二帖", false)).ToArray ());
				Assert.Equal ("2", app.Sql ("SELECT count(*) FROM UploadingMimi"));
				// The tokens come back before the queue is opened.
				me.Tokens.AddRange (tokens);
				// Opens the failed list from the home warning, deletes the first item, then
				// resends the next one.
				string screen = app.Run ("wait 6", "tap MainManagerController/Pager/Home/WarningTranObj", "wait", "pages", "show FailMimi",
					"call FailMimiItem.OnItemClicked", "wait", "tap 删除", "wait", "call DialogBox.OnConfirmBtnClicked", "wait",
					"call FailMimiItem.OnItemClicked", "wait", "tap 重新发送", "wait 8", "pages");
				Assert.Contains ("> pages\nHome > FailMimi\n", screen);
				string list = screen.Substring (screen.IndexOf ("show FailMimi"));
				Assert.Contains ("第一帖", list.Substring (0, list.IndexOf ("> call")));
				Assert.Contains ("第二帖", list.Substring (0, list.IndexOf ("> call")));
				// Once the resend succeeds, the failed list closes and only Home is left.
				Assert.EndsWith ("> pages\nHome\n> quit\n", screen.Replace ("\r", ""));
				// Of the two titles only the resent one is on the server, and the queue is empty.
				Assert.Single (app.Server.Data.Posts, p => p.Title == "第一帖" || p.Title == "第二帖");
				Assert.Equal ("0", app.Sql ("SELECT count(*) FROM UploadingMimi"));
			}
		}

		[Fact]
		public void APostDeletedBeforeItsDetailsOpenShowsItsTipAndGoesBack ()
		{
			using (var app = new AppSession ()) {
				// The post is deleted on the server only.
				app.Server.Data.Posts.Single (p => p.Id == 502).Deleted = true;
				// the radar map still shows the official's post; the user taps it
				string screen = app.Run (AppSession.LoggedIn ("tap Main/Discovery", "wait 2", "call DiscoveryPage.On_RadarBtn_Clicked", "wait 3", "call LBSPlugin.PickMimi 502", "wait 0.5",
					"pages", "show TipUI(Clone)", "wait 2", "pages"));
				// Opening the deleted post's details shows the deleted tip.
				Assert.Contains ("> pages\nDiscovery > MiRadar > Details\n> show TipUI(Clone)\nTipUI(Clone)\n  _TipText \"该咪咪已被删除\"", screen);
				// Two seconds later the details page is gone, leaving Discovery > MiRadar.
				Assert.Contains ("> wait 2\n> pages\nDiscovery > MiRadar\n", screen);
			}
		}

		[Fact]
		public void DetailsLoadAfterAPullOnADeletedPostAndUnlikeWhenMyLikeIsOnALaterPage ()
		{
			using (var app = new AppSession ()) {
				Store data = app.Server.Data;
				data.Follows.Add (new Follow { Id = data.NewId (), UserId = 199, FriendId = 200 });
				// A deleted post of the official's, opened from the radar below.
				AddPost (data, 200, "已删帖", DateTime.Now).Deleted = true;
				data.Comments.Add (new Comment { Id = data.NewId (), PostId = 502, UserId = 200, Content = "欢迎参加", CreateTime = DateTime.Now });
				// my like is older than the ten on the likes tab's first page
				data.Likes.Add (new MimiServer.Like { Id = data.NewId (), PostId = 502, UserId = 199, CreateTime = DateTime.Now });
				for (int i = 0; i < 10; i++) {
					// Ten later likes fill the likes tab's first page.
					data.Likes.Add (new MimiServer.Like { Id = data.NewId (), PostId = 502, UserId = 900 + i, CreateTime = DateTime.Now });
				}
				long deleted = data.Posts.Single (p => p.Deleted).Id;
				// a pull on the deleted post's details (before they go back) leaves the next details loading; unliking there finds me on no page
				string screen = app.Run (AppSession.LoggedIn ("tap Main/Discovery", "wait 2", "call DiscoveryPage.On_RadarBtn_Clicked", "wait 3", "call LBSPlugin.PickMimi " + deleted, "wait 0.5",
					"call DNewsManager.PullUp", "wait 2", "call LBSPlugin.PickMimi 502", "wait 3", "show RManager",
					"tap " + Card + "502/_BottomActionTran/Praise", "wait 2", "tap btnPraise", "wait 6"));
				// The comments of 502 loaded after the pull on the deleted post.
				Assert.Contains ("欢迎参加", screen.Substring (screen.IndexOf ("show RManager")));
				// Unliking when no loaded page holds marbury's like must not throw.
				Assert.DoesNotContain ("Exception", screen);
			}
		}

		[Fact]
		public void OfflinePullInDetailsAddsNoCachedCommentTwice ()
		{
			using (var app = new AppSession ()) {
				Store data = app.Server.Data;
				data.Follows.Add (new Follow { Id = data.NewId (), UserId = 199, FriendId = 200 });
				for (int i = 1; i <= 12; i++) {
					data.Comments.Add (new Comment { Id = data.NewId (), PostId = 502, UserId = 200, Content = "评" + i + "条", CreateTime = DateTime.Now });
				}
				// online the first page of the official's post (the newest card); offline it comes from the cache, and a pull up fails
				app.Run (AppSession.LoggedIn ("call MimiItem.MimiItem_Review", "wait 3"));
				app.Server.Dispose ();
				string screen = app.Run ("wait 6", "call MimiItem.MimiItem_Review", "wait 3", "call DNewsManager.PullUp", "wait 2", "show RManager");
				screen = screen.Substring (screen.IndexOf ("show RManager"));
				// The pull fails offline, and 评12条 appears once: the cached first page was not
				// added again.
				Assert.Single (screen.Split ("评12条").Skip (1));
				// 评3条 is the oldest comment of the cached first page.
				Assert.Contains ("评3条", screen);
			}
		}

		[Fact]
		public void AnUploadOlderThanTheFeedShowsOnPullUpAndAResendWithoutItsFilesEndsItsSpinner ()
		{
			using (var app = new AppSession ()) {
				Store data = app.Server.Data;
				app.Run (AppSession.LoggedIn ());
				MimiServer.User me = data.FindUser (199);
				var tokens = me.Tokens.ToList ();
				me.Tokens.Clear ();
				// The publish is refused and stays queued.
				app.Run (new[] { "wait 6" }.Concat (Publish ("第一帖", false)).ToArray ());
				me.Tokens.AddRange (tokens);
				// since then my older posts are gone and a newer one came from another phone; the upload's content description is lost
				data.Posts.Where (p => p.UserId == 199).ToList ().ForEach (p => p.Deleted = true);
				AddPost (data, 199, "后来的帖", DateTime.Now.AddMinutes (1));
				// Deletes the queued upload's content description file, so its resend has nothing
				// to send.
				System.IO.File.Delete (System.IO.Directory.GetFiles (app.DataPath + "/mimi/UploadDynamic/Content", "*Upload.xml").Single ());
				string screen = app.Run ("wait 6", "call HomeMimiController.PullUp", "wait 2", "show " + Feed,
					"tap MainManagerController/Pager/Home/WarningTranObj", "wait", "pages", "call FailMimiItem.OnItemClicked", "wait", "tap 重新发送", "wait 1", "show TipUI(Clone)", "show CircleLoadingObj(Clone)");
				// After PullUp the newer post is above the queued one in the feed.
				Assert.True (At (screen, "后来的帖") < At (screen, "第一帖"));
				Assert.Contains ("> pages\nHome > FailMimi\n", screen);
				// The resend ends with the load-failed tip and no spinner left on screen.
				Assert.Contains ("_TipText \"加载失败\"\n> show CircleLoadingObj(Clone)\nNo object", screen);
			}
		}

		[Fact]
		public void UserListsKeepGoodPostsBeforeABrokenOneAndPageOnAfterTheirEnd ()
		{
			using (var app = new AppSession ()) {
				Store data = app.Server.Data;
				for (int i = 1; i <= 12; i++) {
					// Twelve posts of user 200, a day apart.
					AddPost (data, 200, "p" + i + "帖", new DateTime (2016, 6, 1).AddDays (i));
				}
				// a post without an address fails to build on the lists; the ones before it stay
				data.Posts.Single (p => p.Title == "p1帖").Address = null;
				data.Posts.Single (p => p.Id == 500).Address = null;
				const string Other = "MainManagerController/Pager/OtherPeople/DetailParent/MimiPanel/ScrollView";
				string screen = app.Run (AppSession.LoggedIn ("tap Main/Me", "wait 2", "show MainManagerController/Pager/Me/MyMiMiPanel",
					"call MimiItem.OnShowUserInfo 密密官方 200", "wait 3", "drag " + Other + " 10000", "wait 3", "show " + Other));
				// My list keeps the good post built before the broken one.
				Assert.Contains ("北京，我来了", screen.Substring (0, screen.IndexOf ("> call MimiItem")));
				string other = screen.Substring (screen.IndexOf ("show " + Other));
				// The other user's list, pulled up, keeps p12 to p2 and the official's post, and
				// drops p1.
				Assert.True (At (other, "p12帖") < At (other, "p2帖") && At (other, "p2帖") < At (other, "密密官方活动"));
				Assert.DoesNotContain ("p1帖", other);
				// with no posts of mine, pulling my empty list up ends the pull
				data.Posts.Where (p => p.UserId == 199).ToList ().ForEach (p => p.Deleted = true);
				// An empty list pulled up must clear its loading object.
				screen = app.Run ("wait 6", "tap Main/Me", "wait 2", "drag MainManagerController/Pager/Me/MyMiMiPanel/ScrollView 10000", "wait 2", "show MainManagerController/Pager/Me/MyMiMiPanel");
				Assert.DoesNotContain ("PullUpLoadingObj", screen);
			}
		}
	}
}
