/*
 * Checks the points page, the daily sign-in, the points details and history, and the points mall
 * by scripting the app against the in-process server. OnPointsPage logs in through
 * AppSession.LoggedIn and opens the Integral tab before the caller's commands. Tests read the
 * transcript and then the server's Store: score records, exchanges and ScoreOf. Some tests first
 * change the seeded score records to set up the case.
 */
using System;
using System.Linq;
using MimiServer;
using Xunit;

namespace Mimi.Tests
{
	public class PointsTests
	{
		const string Pager = "MainManagerController/Pager/";

		/// Logs in (the seed gives marbury 80 points) and opens the points page.
		static string[] OnPointsPage (params string[] then)
		{
			return AppSession.LoggedIn (new[] { "tap Main/Integral", "wait 3" }.Concat (then).ToArray ());
		}

		/// <summary>
		/// Counts marbury's score records whose Obj is "1" and whose date is today by the local
		/// clock. One sign-in gives 1; a second sign-in the same day would give 2.
		/// </summary>
		static int SignRecords (Store data)
		{
			return data.ScoreRecords.Count (r => r.UserId == 199 && r.Obj == "1" && r.Date.Date == DateTime.Now.Date);
		}

		[Fact]
		public void PointsPageShowsMyScoreAndRankingAndSignsInOnceADay ()
		{
			using (var app = new AppSession ()) {
				string screen = app.Run (OnPointsPage ("show _Lab_UserName", "tap _Btn_Sign", "wait 1", "show TipUI(Clone)", "show _Lab_Score", "show _Lab_Ranking"));
				Assert.Contains ("_Lab_UserName \"马布里\"", screen);
				Assert.Contains ("签到成功，获得 5 积分", screen);
				// The seed's 80 points plus the 5 from signing in.
				Assert.Contains ("_Lab_Score \"85\"", screen);
				Assert.Contains ("_Lab_Ranking \"排名1\"", screen);
				Assert.Equal (1, SignRecords (app.Server.Data));
				// the next start the same day: the server says signed, so the button stays off
				Assert.Contains ("_Btn_Sign is disabled", app.Run ("wait 6", "tap Main/Integral", "wait 3", "tap _Btn_Sign", "wait 1"));
				Assert.Equal (1, SignRecords (app.Server.Data));
			}
		}

		[Fact]
		public void RankingIsAbsentBeforeAnyPoints ()
		{
			using (var app = new AppSession ()) {
				// With all of marbury's records gone, the ranking label falls back to its
				// no-ranking text.
				app.Server.Data.ScoreRecords.RemoveAll (r => r.UserId == 199);
				Assert.Contains ("_Lab_Ranking \"未有排名\"", app.Run (OnPointsPage ("show _Lab_Ranking")));
			}
		}

		[Fact]
		public void AnExchangeOfTheGoodsWithTheSignInsKeyIsNotASignIn ()
		{
			using (var app = new AppSession ()) {
				Store data = app.Server.Data;
				// goods 1 bought yesterday and today: its record carries the gid "1", the sign-in task's key
				foreach (int day in new[] { -1, 0 }) {
					// One record dated yesterday and one dated today, both with Obj "1", which
					// SignRecords would count as sign-ins. The tip must still report a successful
					// sign-in.
					data.ScoreRecords.Add (new ScoreRecord { Id = data.NewId (), UserId = 199, Type = "1", TaskId = "1", Obj = "1", Date = DateTime.Now.AddDays (day) });
				}
				Assert.Contains ("签到成功，获得 5 积分", app.Run (OnPointsPage ("tap _Btn_Sign", "wait 1", "show TipUI(Clone)")));
			}
		}

		[Fact]
		public void PointsDetailsShowTheDailyLimitAndTheDailyAndAdvancedTasks ()
		{
			using (var app = new AppSession ()) {
				string screen = app.Run (OnPointsPage ("tap _Btn_Score", "wait 2", "show IntegralDetails", "tap Advanced", "wait 1", "show AdvancedPanel"));
				Assert.Contains ("任务每天最多获得[-][FB7B81] 100 ", screen);
				Assert.Contains ("_Lab_Content \"每天签到可获得积分，连续签到额外+2\"", screen);
				Assert.Contains ("_Lab_Title \"解密\"", screen);
				// The index of the advanced tab's show splits the transcript: 参加活动 appears only
				// after it, so it is an advanced task and not a daily one.
				int advanced = screen.IndexOf ("> show AdvancedPanel");
				Assert.Contains ("_Lab_Title \"参加活动\"", screen.Substring (advanced));
				Assert.DoesNotContain ("参加活动", screen.Substring (0, advanced));
			}
		}

		[Fact]
		public void PointsHistoryGroupsByMonthPagesOnAndFiltersUsedPoints ()
		{
			using (var app = new AppSession ()) {
				// opened, left before the first page came and opened again: the first page once
				string screen = app.Run (OnPointsPage ("tap _Btn_Score", "wait 2", "tap _Btn_Record", "call MainManagerController.RemovePageFromStack", "tap _Btn_Record", "wait 2", "show _Unit_All",
					"call IntegralRecordUnit.PullUp", "wait 2", "show _Unit_All", "tap Use", "wait 2", "show _Unit_Use"));
				// Split without Skip: shows[1] is the first All list, shows[2] the list after
				// PullUp, and shows[3] the Use list.
				string[] shows = screen.Split ("> show ");
				// first page: the ten newest under their months' totals, then the rest on pulling up
				Assert.Contains ("获取：[-][FF89BBFF]60[-]  [8C8C8CFF]使用：[-][FF89BBFF]20", shows [1]);
				Assert.Contains ("获取：[-][FF89BBFF]40[-]  [8C8C8CFF]使用：[-][FF89BBFF]0", shows [1]);
				// The 15:00 record appears once, so reopening before the first page arrived did
				// not add that page twice.
				Assert.Single (shows [1].Split ("\"2026-10-20 15:00:00\"").Skip (1));
				// The records of that day lie beyond the first ten and appear only after PullUp.
				Assert.DoesNotContain ("2026-10-10", shows [1]);
				Assert.Contains ("\"2026-10-08 09:00:00\"", shows [2]);
				// The Use filter lists only spent points, as negative tips.
				Assert.Contains ("_Lab_Tip \"-20\"", shows [3]);
				Assert.DoesNotContain ("_Lab_Tip \"+", shows [3]);
			}
		}

		[Fact]
		public void MallExchangesVirtualGoodsAfterTheDialogAndPhysicalGoodsWithTheAddress ()
		{
			using (var app = new AppSession ()) {
				string order = Pager + "Order/_Tran_InputPanel/";
				string screen = app.Run (OnPointsPage (
					"tap " + Pager + "Integral/_Tran_AreaParent/2/_Btn_Item", "wait 2", "tap " + Pager + "Area/_Tran_Parent/3/_Btn_Item", "wait 2",
					"tap " + Pager + "AreaDetails/_Btn_Exchange", "call DialogBox.OnConfirmBtnClicked", "wait 1", "show TipUI(Clone)",
					"show " + Pager + "AreaDetails/_Btn_Exchange", "call MainManagerController.RemovePageFromStack", "call MainManagerController.RemovePageFromStack",
					"tap " + Pager + "Integral/_APage_Hot/_Tran_Parent/1/_Btn_Item", "wait 2", "tap " + Pager + "AreaDetails/_Btn_Exchange",
					"type " + order + "Name 张三", "type " + order + "Phone 13800138000", "tap " + Pager + "Order/_Btn_Confirm", "show TipUI(Clone)",
					"type " + order + "Postcode 518000", "tap " + order + "Area", "call RegionalChoiceSupervise.On_BtnFinished_Clicked", "type " + order + "Address 科技园1号",
					"tap " + Pager + "Order/_Btn_Confirm", "call DialogBox.OnConfirmBtnClicked", "wait 2", "pages", "call MainManagerController.RemovePageFromStack", "show _Lab_Score"));
				Assert.Contains ("_TipText \"兑换成功\"", screen);
				Assert.Contains ("_Btn_Exchange \"已兑换\"", screen);   // the second of two exchanges the seed allows
				// Confirming before the postcode, area and address are filled shows this tip and
				// leaves the order open.
				Assert.Contains ("_TipText \"请填写完整的收货信息\"", screen);
				Assert.Contains ("> pages\nIntegral > AreaDetails\n", screen);
				Assert.Contains ("_Lab_Score \"10\"", screen);   // 80 - 20 - 50
				MimiServer.Exchange physical = app.Server.Data.Exchanges.Single (e => e.UserId == 199 && e.GoodsId == "1");
				// The order keeps the typed fields, and City holds the region picker's choice
				// after Finished is pressed without picking.
				Assert.Equal (new[] { "张三", "13800138000", "518000", "广东省深圳市福田区", "科技园1号" }, new[] { physical.UserName, physical.Phone, physical.Postcode, physical.City, physical.Address });
				Assert.Equal (10, app.Server.Data.ScoreOf (199));
			}
		}

		[Fact]
		public void MallRefusesAnAreaAboveMyScoreAndShowsTheServersMessageWhenPointsAreShort ()
		{
			using (var app = new AppSession ()) {
				// Only marbury's spending records are left, so his score is at most zero.
				app.Server.Data.ScoreRecords.RemoveAll (r => r.UserId == 199 && r.Score > 0);
				string screen = app.Run (OnPointsPage ("tap " + Pager + "Integral/_Tran_AreaParent/3/_Btn_Item", "wait 1", "show PromptBox(Clone)", "pages",
					"tap " + Pager + "Integral/_APage_Hot/_Tran_Parent/2/_Btn_Item", "wait 2", "tap " + Pager + "AreaDetails/_Btn_Exchange",
					"call DialogBox.OnConfirmBtnClicked", "wait 1", "show TipUI(Clone)"));
				// Area 3 is refused with a prompt and no page is pushed, as the following pages
				// check shows.
				Assert.Contains ("积分不足，无法进入该专区", screen);
				Assert.Contains ("> pages\nIntegral\n", screen);
				// The exchange reaches the server, which refuses it; the tip shows the server's
				// message, and no exchange is stored.
				Assert.Contains ("_TipText \"积分不足\"", screen);
				Assert.DoesNotContain (app.Server.Data.Exchanges, e => e.UserId == 199 && e.GoodsId == "2");
			}
		}

		[Fact]
		public void MallButtonOpensTheDuibaLoginUrlInTheWebView ()
		{
			using (var app = new AppSession ()) {
				string screen = app.Run (OnPointsPage ("tap _Btn_Mall", "wait 2", "pages", "show " + Pager + "WebView/_UrlLab"));
				Assert.Contains ("> pages\nIntegral > WebView\n", screen);
				// The login URL carries the app key, marbury's current 80 credits, a numeric
				// timestamp, the uid and a 32-digit lowercase hex sign.
				Assert.Matches ("_UrlLab \"http://www.duiba.com.cn/autoLogin/autologin\\?appKey=mimi-app-key&credits=80&timestamp=\\d+&uid=199&sign=[0-9a-f]{32}\"", screen);
			}
		}
	}
}
