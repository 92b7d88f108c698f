/*
 * Drives the player through the Discovery tab and the pages opened from it, logged in as the seed
 * user marbury (id 199). Each test builds an AppSession and may change the server's seed data
 * before Run. It then checks the printed screen, the server's data, files under DataPath and the
 * app's local SQLite database. OnDiscovery builds every first run from AppSession.LoggedIn plus a
 * tap on the Discovery tab. A second Run on the same AppSession starts the app again over the same
 * data folder, so it begins with "wait 6" and taps back to Discovery without logging in.
 */
using System.Collections.Generic;
using System.Linq;
using MimiServer;
using Xunit;

namespace Mimi.Tests
{
	public class DiscoveryTests
	{
		/// Logs marbury in, opens the Discovery tab, then runs the commands.
		static string[] OnDiscovery (params string[] commands)
		{
			// The Discovery tap and its "wait 3" go between the login steps and the test's own
			// commands, so every command list here starts on a loaded Discovery page.
			return AppSession.LoggedIn (new[] { "tap Main/Discovery", "wait 3" }.Concat (commands).ToArray ());
		}

		[Fact]
		public void DiscoveryShowsCompaniesEventsAndMissAsiaState ()
		{
			using (var app = new AppSession ()) {
				// one bulletin and the Miss Asia event: two cards, so the list of events scrolls
				app.Server.Data.Bulletins.RemoveAt (1);
				string screen = app.Run (OnDiscovery ("show Discovery", "drag MainManagerController/Pager/Discovery/_Scrollview_SpecialEvent 500", "call MissAsiaSupervise.get__VotesNums", "tap BtnEnterprise", "wait 2", "pages", "show EnterprisePromotion"));
				// Checks that no command, such as the drag on the event list, was reported as
				// acting on a disabled object.
				Assert.DoesNotContain ("is disabled", screen);
				Assert.Contains ("马布里来了", screen);
				Assert.Contains ("亚洲小姐 · 密密赛区", screen);
				// The show output indents children under their parent, so 200 is the first item of
				// the company list.
				Assert.Contains ("companylistParent\n    200", screen);
				// Ten votes are left because none were given. In the ranking test, 8 already given
				// leave 2, which is why its three taps record 2 votes and leave 0.
				Assert.Contains ("get__VotesNums\n10\n", screen);
				Assert.Contains ("Discovery > EnterprisePromotion", screen);
				Assert.Contains ("密密商城", screen);
				// The fetched companies are also stored in the local Recommend table as user ids
				// 200 and 201.
				Assert.Equal ("200,201", app.Sql ("select User from Recommend where Type='company' order by User"));
			}
		}

		[Fact]
		public void APageSetsTheTopBarsTitleAndItsReturnButtonGoesBack ()
		{
			using (var app = new AppSession ()) {
				// Splitting on the show echo gives three parts. Part 1 runs from the Setting
				// page's show through the return tap and pages, and part 2 holds the show after
				// going back.
				string[] shows = app.Run (OnDiscovery ("call MainManagerController.NewPage Setting", "wait", "show Common", "tap BtnReturn", "wait", "pages", "show Common")).Split ("> show Common");
				Assert.Contains ("_Title \"设置\"", shows [1]);
				Assert.Contains ("\n  BtnReturn\n", shows [1]);
				// After the return tap, the page stack holds only Discovery again.
				Assert.Contains ("> pages\nDiscovery\n", shows [1]);
				Assert.Contains ("_Title \"发现\"", shows [2]);
			}
		}

		[Fact]
		public void OfflineDiscoveryShowsTheCompaniesCachedInTheDatabase ()
		{
			using (var app = new AppSession ()) {
				// This first run logs in and lets Discovery save its companies locally. The second
				// run starts from that saved state.
				app.Run (OnDiscovery ());
				// With the server gone, every request in the second run fails, so only the local
				// cache can fill the lists.
				app.Server.Dispose ();
				// Discovery opened twice, then activities, whose pull for more fails too
				string screen = app.Run ("wait 6", "tap Main/Discovery", "wait 3", "tap Main/Home", "wait", "tap Main/Discovery", "wait 3", "show MainManagerController/Pager/Discovery/companylistParent", "tap BtnEnterprise", "wait 2", "show EnterprisePromotion",
					"call MainManagerController.RemovePageFromStack", "wait", "tap BtnActivity", "wait 2", "drag MainManagerController/Pager/MiActivity/_ScrollviewSuperviseCtrl/scrollView 10000", "wait 3", "show MainManagerController/Pager/MiActivity/_ScrollviewSuperviseCtrl");
				Assert.Contains ("companylistParent\n  200 (", screen);
				Assert.Contains ("\n  201 (", screen);
				// Skip(1) leaves one piece per occurrence, so the mall's name label appears
				// exactly once in the output, although Discovery was opened twice.
				Assert.Single (screen.Split ("_Lab_Name \"密密商城\"").Skip (1));
				// the list springs back and its "loading more" sign goes
				Assert.DoesNotContain ("pullUpTipObj", screen);
			}
		}

		[Fact]
		public void BannerCarouselTurnsAndATapOpensItsWebPage ()
		{
			using (var app = new AppSession ()) {
				// Adds a second banner with id 13 next to the seed's banner with id 10. Its web
				// page has no scheme.
				app.Server.Data.Adverts.Add (new Dictionary<string, string> { { "type", "0" }, { "id", "13" }, { "picture", "http://other.media-store.example/seed/ad1.png" },
					{ "webPage", "shop.example.com/sale" }, { "createDate", "2016-06-01 10:00:00" }, { "updateDate", "2016-06-01 10:00:00" } });
				string screen = app.Run (OnDiscovery ("tap MainManagerController/Pager/Discovery/_SpecialEventsParent/1", "wait 1", "show Marbury", "call UICenterOnChild.get_centeredObject",
					"wait 3", "call UICenterOnChild.get_centeredObject", "tap 13", "wait 1", "show WebView"));
				Assert.Contains ("_Parent\n      10 (1x1)\n      13 (1x1)\n", screen);
				// Right after the tap on the events list, banner 10 is centred.
				Assert.Contains ("get_centeredObject\n10 (UnityEngine.GameObject)", screen);
				// Three waits later, banner 13 is centred without any drag, so the carousel turned
				// by itself.
				Assert.Contains ("get_centeredObject\n13 (UnityEngine.GameObject)", screen);
				Assert.Contains ("_UrlLab \"http://shop.example.com/sale\"", screen);
				// Both banners are kept locally under type 'Activity', including the one the
				// server sent with type "0".
				Assert.Equal ("10,13", app.Sql ("select id from Advertisement where type='Activity' order by id"));
			}
		}

		[Fact]
		public void ActivitiesPageThroughThenOneDownloadsCountsMeInAndStartsAR ()
		{
			using (var app = new AppSession ()) {
				// Nine copies give ids 3 to 11, so the list needs both PullUp calls before "活动11"
				// is shown.
				for (int id = 3; id <= 11; id++) {
					// The copy constructor makes each new entry separate from the seed's second
					// activity, so changing id and name leaves the seed entry as it was.
					var a = new Dictionary<string, string> (app.Server.Data.Activities [1]);
					a ["id"] = id.ToString ();
					a ["name"] = "活动" + id;
					app.Server.Data.Activities.Add (a);
				}
				string screen = app.Run (OnDiscovery ("tap BtnActivity", "wait 2", "call MiActivity.PullUp", "wait 1", "call MiActivity.PullUp", "wait 2", "show MainManagerController/Pager/MiActivity/_Parent",
					"tap MainManagerController/Pager/MiActivity/_Parent/1", "wait 3", "show MiActivityDetails", "tap _Btn_Start", "wait 5", "pages"));
				Assert.Contains ("Name \"活动11\"", screen);
				Assert.Contains ("Content \"扫描海报，找到藏在城市里的密密。\"", screen);
				// The tapped item's package files are saved under Activity/1, one folder per
				// package id.
				foreach (string file in new[] { "101/101.mimi", "101/101_M.mimi", "102/102.mimi", "102/102_M.mimi", "102/102_W.mimi" }) {
					Assert.True (System.IO.File.Exists (app.DataPath + "/mimi/Activity/1/miPackage/" + file), file);
				}
				// Starting the activity raised the first seed activity's partake count from the
				// seed's value to "1".
				Assert.Equal ("1", app.Server.Data.Activities [0] ["partakeCount"]);
			}
		}

		[Fact]
		public void RadarFindsNearbyPostsAndOpensThePickedOne ()
		{
			using (var app = new AppSession ()) {
				// Process.Start copies this test process's environment into the player, which is
				// how the place reaches the app.
				System.Environment.SetEnvironmentVariable ("MIMI_LOCATION", "39.9,116.27");
				string screen;
				try {
					screen = app.Run (OnDiscovery ("tap BtnRadar", "wait 1", "call MiRadar.On_RadarBtn_Clicked", "wait 4", "call LBSPlugin.PickMimi 501", "wait 3", "pages", "show Details"));
				} finally {
					// Cleared before the second Run, so that run uses the phone's default place.
					System.Environment.SetEnvironmentVariable ("MIMI_LOCATION", null);
				}
				// Marbury's own icon was downloaded and cached as 199.mimi.
				Assert.True (System.IO.File.Exists (app.DataPath + "/mimi/User/ICON/199.mimi"));
				Assert.Contains ("Discovery > MiRadar > Details", screen);
				Assert.Contains ("北京，我来了", screen);
				// far from every post (the phone's own default place): the radar says nothing is near
				Assert.Contains ("_TipText \"附近暂时没有咪咪\"", app.Run ("wait 6", "tap Main/Discovery", "wait 3", "tap BtnRadar", "wait 1", "call MiRadar.On_RadarBtn_Clicked", "wait 3", "show TipUI(Clone)"));
			}
		}

		/// <summary>
		/// Path prefix of the Miss Asia page's objects under the pager.
		/// </summary>
		const string MissAsia = "MainManagerController/Pager/MissAsia/";

		[Fact]
		public void SignUpForMissAsiaEnrolsMeAndMyShowEditsMyAlbum ()
		{
			using (var app = new AppSession ()) {
				string screen = app.Run (OnDiscovery ("tap MainManagerController/Pager/Discovery/_SpecialEventsParent/3", "wait 3", "show " + MissAsia + "SignUpPanel",
					"tap _Btn_SignUp", "wait 2", "show _Tran_CoverAlbum", "tap _Btn_Submit", "show _Lab_ErrorTip",
					"tap _Tex_Head", "wait", "tap 从相册选择", "wait 2", "tap Btn_Add", "wait", "tap 从相册选择", "wait 2",
					"type _Input_Name 林小美", "type _Input_Phone 13800138000", "tap _Btn_DateBirth", "wait", "drag _Tran_Year 1000", "drag _Tran_Month 400", "drag _Tran_Day 600", "call DateChoiceSupervise.On_BtnFinished_Clicked",
					"tap _Btn_Area", "wait", "drag _Tran_Province 400", "call RegionalChoiceSupervise.On_BtnFinished_Clicked",
					"type _Input_Bust 84", "type _Input_Waist 60", "type _Input_Hip 88", "type _Input_Declaration 我爱密密", "tap _Btn_Submit", "wait 5",
					"tap " + MissAsia + "_ToggleS/Dynamic", "wait 3", "show " + MissAsia + "DynamicPanel/_DynamicPage/_Parent",
					"tap " + MissAsia + "_ToggleS/SignUp", "tap _Btn_AddAlbum", "wait", "tap 从相册选择", "wait 3"));
				Assert.Contains ("_DPicturerGroup\n        0 (1x1)\n        1 (1x1)\n        2 (1x1)\n", screen);
				// the album's confirm and cancel wait for delete mode
				Assert.Contains ("_Tran_CoverAlbum\n  Album\n  Btn_Add\n  Btn_Delete\n>", screen);
				// The first submit, with the form still empty, shows the name error.
				Assert.Contains ("_Lab_ErrorTip \"名称必须小于20位且不能为空\"", screen);
				Assert.Contains ("_Lab_Name \"林小美\"", screen);
				Contestant me = app.Server.Data.Contestants.Single ();
				// opened before I enrolled, Miss Asia logs nothing; the wheels dragged by 5, 2 and 3 rows and the provinces by 2 (Province.xml's third, a city of one)
				Assert.DoesNotContain ("Exception", screen);
				// The birthday is written without zero padding, as year-3-4. The region joins
				// province and city with no separator.
				Assert.Equal (new object[] { 199L, "林小美", "13800138000", (System.DateTime.Now.Year - 5) + "-3-4", "上海市上海市", "84", "60", "88", "我爱密密" },
					new object[] { me.UserId, me.Name, me.Phone, me.Birthday, me.Region, me.Bust, me.Waist, me.Hips, me.Declaration });
				Assert.StartsWith ("http://head.media-store.example/", me.Head);
				// Two album pictures were uploaded for the new contestant, one for each picture
				// added after the head.
				Assert.Equal (2, app.Server.Data.Albums.Count (a => a.ContestantId == me.Id && a.Url.StartsWith ("http://album.media-store.example/")));
				// The lowest album id is kept so the second run can tap that album's delete button
				// by path.
				long first = app.Server.Data.Albums.Min (a => a.Id);
				// The album's delete button is reached through the object named after its id.
				screen = app.Run ("wait 6", "tap Main/Discovery", "wait 3", "tap MainManagerController/Pager/Discovery/_SpecialEventsParent/3", "wait 3", "show _BFWP", "tap _Btn_DeleteAlbum", "tap " + MissAsia + "SignUpPanel/_Obj_Show/_MyShowPage/_BFWP/_Tran_CAlbumParent/" + first + "/Delete", "tap _Btn_ConfirmDelete", "wait 2", "show _BFWP");
				// my show's confirm and cancel neither before delete mode nor after it
				Assert.Equal (3, screen.Split ("  _Btn_AddAlbum\n  _Btn_DeleteAlbum\n  _Tran_CAlbumParent\n").Length);
				// The album with the lowest id is gone, and one album is left in all.
				Assert.DoesNotContain (app.Server.Data.Albums, a => a.Id == first);
				Assert.Single (app.Server.Data.Albums);
			}
		}

		[Fact]
		public void RankingPagesSearchesAndAContestantGetsMyVotesAndFollow ()
		{
			using (var app = new AppSession ()) {
				for (int i = 1; i <= 6; i++) {
					// Six contestants with ids 901 to 906 are added. Only 906, "王丽6", belongs to
					// user 201, and the rest belong to user 200, so searching for 王 finds just
					// 906.
					app.Server.Data.Contestants.Add (new Contestant { Id = 900 + i, UserId = i == 6 ? 201 : 200, Name = (i == 6 ? "王丽" : "选手") + i, Birthday = "1996-01-01", Bust = "80", Waist = "60", Hips = "85" });
				}
				// today I have already given 8 of my 10 votes
				app.Server.Data.Votes.Add (new Vote { Id = 1, VoterId = 199, ContestantId = 901, Votes = 8, Date = System.DateTime.Now });
				string screen = app.Run (OnDiscovery ("tap MainManagerController/Pager/Discovery/_SpecialEventsParent/3", "wait 3", "tap " + MissAsia + "_ToggleS/Vote", "wait 2",
					"call VotePage.PullUp", "wait 2", "show " + MissAsia + "VotePanel/_VotePage/_AllParent", "type _Input_Search 王", "call VotePage.On_InputSearch_Submit", "wait 2",
					"show " + MissAsia + "VotePanel/_VotePage/_SearchParent", "tap " + MissAsia + "VotePanel/_VotePage/_SearchParent/906/_Btn_Item", "wait 3",
					"tap _Btn_Vote", "tap _Btn_Vote", "tap _Btn_Vote", "show TipUI(Clone)", "show _Lab_VotesNum", "tap _Btn_Follow", "wait 2",
					// a page over hers sends my votes; back on her page and away again sends nothing more
					"call MainManagerController.NewPage Setting", "wait 2", "call MainManagerController.RemovePageFromStack", "wait", "call MainManagerController.RemovePageFromStack", "wait 2", "call MissAsiaSupervise.get__VotesNums"));
				Assert.Contains ("_Lab_Name \"选手5\"", screen);
				Assert.Contains ("_Lab_Rank \"NO.6\"", screen);
				Assert.Matches ("_SearchParent\n  906\n", screen);
				// Of three taps with 2 votes left, the third shows the used-up tip, and the label
				// reads 0.
				Assert.Contains ("_Lab_VotesNum \"0\"", screen);
				Assert.Contains ("您的票数已用完", screen);
				Assert.Contains ("get__VotesNums\n0\n", screen);
				Vote vote = app.Server.Data.Votes.Single (v => v.Id != 1);
				// The new vote record holds the two votes given to 906, apart from the eight
				// already on 901.
				Assert.Equal (new long[] { 199, 906, 2 }, new long[] { vote.VoterId, vote.ContestantId, vote.Votes });
				// Following a contestant follows her user, 201, not the contestant id.
				Assert.Contains (app.Server.Data.Follows, f => f.UserId == 199 && f.FriendId == 201);
			}
		}

		[Fact]
		public void PickersOfferTheDaysOfTheMonthAndTheAreasOfTheCityPicked ()
		{
			using (var app = new AppSession ()) {
				// Path prefix of the pages inside the pager.
				const string P = "MainManagerController/Pager/";
				string screen = app.Run (OnDiscovery ("tap " + P + "Discovery/_SpecialEventsParent/3", "wait 3", "tap _Btn_SignUp", "wait 2",
					"tap _Btn_DateBirth", "wait", "drag _Tran_Month 200", "wait", "drag _Tran_Day 6000", "wait", "call DateChoiceSupervise.On_BtnFinished_Clicked", "show _Input_DateOfBirth",
					// the form's picker has no areas: Guangzhou, the first province's second city; then the mall's order page, whose picker has areas, opens on it
					"tap _Btn_Area", "wait", "drag _Tran_City 200", "wait", "call RegionalChoiceSupervise.On_BtnFinished_Clicked",
					"tap Main/Integral", "wait 3", "tap " + P + "Integral/_APage_Hot/_Tran_Parent/1/_Btn_Item", "wait 2", "tap " + P + "AreaDetails/_Btn_Exchange", "wait",
					"tap " + P + "Order/_Tran_InputPanel/Area", "wait", "call RegionalChoiceSupervise.On_BtnFinished_Clicked", "show " + P + "Order/_Tran_InputPanel/Area"));
				int year = System.DateTime.Now.Year;
				// February is picked, and the long day drag runs past its end onto the last day,
				// so in a leap year this reads year-2-29.
				Assert.Contains ("_Input_DateOfBirth [" + year + "-2-" + System.DateTime.DaysInMonth (year, 2) + "]", screen);
				Assert.Contains ("AreaInput [广东省广州市天河区]", screen);
			}
		}
	}
}
