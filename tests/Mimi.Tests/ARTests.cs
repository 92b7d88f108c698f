/*
 * Drives the app through AppSession with scripted command lines (tap an object path, wait seconds,
 * call Class.Method, show a subtree, pages, track and lost with a marker index) and checks the
 * printed transcript, the fake server's stored data and call log, and files under the session's
 * data folder. Each test owns one session in a using block. Several run it twice or three times,
 * changing app.Settings or the server's seeded data in between, and start each later run with
 * "wait 6". The transcript echoes every command after "> ", so the assertions anchor on those
 * echoes and on the indented tree that show prints.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Xunit;

namespace Mimi.Tests
{
	public class ARTests
	{
		/// <summary>
		/// Prepends "wait 5" to the given commands and hands them to AppSession.LoggedIn; its
		/// result is the array app.Run is given.
		/// </summary>
		static string[] LoggedIn (params string[] commands)
		{
			return AppSession.LoggedIn (new[] { "wait 5" }.Concat (commands).ToArray ());
		}

		/// <summary>
		/// Post 501's card is built from this by Replace, which swaps every "500" in the path; it
		/// occurs only once here.
		/// </summary>
		const string Card500 = "MainManagerController/Pager/Home/ScrollView/Grid/_ScrollListObj/MiMi/500/_MarkerTexTran/0";

		[Fact]
		public void APostOpensInARAndShowsItsContentWhileTheMarkerIsTrackedOrAtItsPlace ()
		{
			using (var app = new AppSession ()) {
				// Runs the whole post flow in one script: open post 500, track and lose marker 0,
				// favourite it, return to Home, then open post 501.
				string screen = app.Run (LoggedIn ("tap " + Card500, "wait 3", "pages", "track 0", "wait 2", "show ARObj/TargetObj", "lost 0", "wait", "show ARObj/TargetObj", "tap ARObj/_MoreTranObj/btn_collection", "wait 2", "tap ARObj/_Btn_Return", "wait 2", "pages",
					"tap " + Card500.Replace ("500", "501"), "wait 3", "show ARObj/TargetObj"));
				Assert.Contains ("> pages\nHome > AR\n", screen);
				Assert.Contains ("> show ARObj/TargetObj\nTargetObj\n  0\n    Picture (", screen);
				// Nothing is printed under marker 0 before the next prompt, so its content is gone
				// once the marker is lost.
				Assert.Contains ("> lost 0\n> wait\n> show ARObj/TargetObj\nTargetObj\n  0\n>", screen);
				// User 199 is the id these tests expect the logged-in account to have; Partakes
				// below is checked with the same id.
				Assert.Contains (app.Server.Data.Favorites, f => f.UserId == 199 && f.PostId == 500);
				// After the return button, the page stack is back to Home alone.
				Assert.Contains ("> pages\nHome\n> tap ", screen);
				// the LBS post: the route is planned to its place, then its video is shown in front of the camera there
				Assert.Matches ("TargetObj\n  0\n    _VRTarget\n    Video\n      videomanger\n(.*\n)*> quit", screen);
			}
		}

		[Fact]
		public void AModelPostFetchesItsModelByIdAndShowsItOnItsMarker ()
		{
			using (var app = new AppSession ()) {
				// a phone whose numbers take a decimal comma reads the dotted numbers of the content
				app.Settings ["LANG"] = "fr_FR.UTF-8";
				// Seeds the content file as a Model dynamic whose position, rotation and scale are
				// written with dots.
				app.Server.Data.Media ["other.media-store.example/seed/199-1.xml"] = Encoding.UTF8.GetBytes ("<MiMi><dynamic><type>Model</type><content>1#11#cat</content><position>(0.0, 0.5, 0.0)</position><rostation>(0.0, 0.0, 0.0)</rostation><scale>(1.0, 1.0, 1.0)</scale></dynamic></MiMi>");
				string screen = app.Run (LoggedIn ("tap " + Card500, "wait 3", "track 0", "wait 3", "show ARObj/TargetObj"));
				Assert.Contains ("TargetObj\n  0\n    Model\n", screen);
				// The expected path carries the 1 and 11 of the content 1#11#cat.
				Assert.True (File.Exists (Path.Combine (app.DataPath, "mimi/Model/model/1/11_v1mod.mimi")));
				Assert.Contains (app.Server.Calls, c => c.Contains ("queryModelsById"));
			}
		}

		[Fact]
		public void APhotoTakenInARIsSavedAndSharedAndARecordedVideoIsShared ()
		{
			using (var app = new AppSession ()) {
				// The photo is shared to qq and the recorded video to wechat, each from its own
				// MoreMenu.
				string screen = app.Run (LoggedIn ("tap " + Card500, "wait 3", "call ARUI_Sup.On_BtnCapture_Clicked", "wait 2", "pages", "call PhotoTran.SavePictureToGallery", "tap MainManagerController/Pager/PhotoTran/btnShare",
					"tap MoreMenu(Clone)/_Grid/0/qq", "wait 3", "call PhotoTran.OnReturn", "wait 3", "call ARUI_Sup.OnBtnRecordVideo_Press", "wait 2", "call ARUI_Sup.OnBtnRecordVideo_Release", "wait 2", "pages",
					"tap MainManagerController/Pager/VideoTran/btnShare", "tap MoreMenu(Clone)/_Grid/0/wechat", "wait 3"));
				Assert.Contains ("> pages\nHome > AR > PhotoTran\n", screen);
				Assert.Contains ("> pages\nHome > AR > VideoTran\n", screen);
				// Saving puts exactly one file in the Gallery folder.
				Assert.Single (Directory.GetFiles (Path.Combine (app.DataPath, "Gallery")));
				// Counts each call whose text contains encryptShare: one for the photo share and
				// one for the video share.
				Assert.Equal (2, app.Server.Calls.Count (c => c.Contains ("encryptShare")));
				// A key ending in .mp4 shows the recorded video reached the fake server's media
				// store.
				Assert.Contains (app.Server.Data.Media.Keys, k => k.EndsWith (".mp4"));
			}
		}

		[Fact]
		public void APhotoCancelledWhileItIsSavedEndsQuietly ()
		{
			using (var app = new AppSession ()) {
				// "wait 0" puts the cancel right after the capture, while the picture is still
				// being saved.
				string screen = app.Run (LoggedIn ("tap Main/Me", "wait 2", "call MePage.OnCustomerInfo", "wait 2", "call SelfUserInfoManager.OnHeadClicked", "wait 2", "call TranUserInfo.OnMoreBtnClicked", "wait",
					"tap 拍照", "wait", "call CaptureController.OnCaptureBtnClicked", "wait 0", "call CaptureController.OnCaptureReturnClicked", "wait 2", "pages"));
				Assert.Contains ("> pages\nMe > UserInfo > HeadPortrait\n", screen);
				// The whole transcript is checked, so an exception printed at any step fails the
				// test.
				Assert.DoesNotContain ("Exception", screen);
				Assert.Single (Directory.GetFiles (Path.Combine (app.DataPath, "Gallery")));
			}
		}

		/// <summary>
		/// Commands that open the activity list from Discovery; each activity test appends them
		/// after LoggedIn's "wait 5", and a later run repeats them after its own "wait 6".
		/// </summary>
		static readonly string[] ToActivities = { "tap Main/Discovery", "wait 3", "call DiscoveryPage.On_ActivityBtn_Clicked", "wait 3" };

		[Fact]
		public void AnActivityOpensInARWithTheContentOfEachMarker ()
		{
			using (var app = new AppSession ()) {
				string screen = app.Run (LoggedIn (ToActivities.Concat (new[] { "tap MainManagerController/Pager/MiActivity/_Parent/1", "wait 3", "tap _Btn_Start", "wait 3", "pages", "track 1", "wait 2", "show ARObj/TargetObj/1", "lost 1", "track 0", "wait 2", "show ARObj/TargetObj" }).ToArray ()));
				Assert.Contains ("MiActivityDetails > AR\n", screen);
				// Assert.Matches takes a regular expression, so the parentheses of WebPage(Clone)
				// are escaped and each ".*\n" allows one line of any text.
				Assert.Matches ("> show ARObj/TargetObj/1\n1\n  New Game Object\n    WebPage\\(Clone\\).*\n.*\n  Video\n    videomanger\n", screen);
				Assert.Matches ("TargetObj\n  0\n    Picture .*\n.*\n.*\n  1\n    New Game Object\n.*\n.*\n> quit", screen);
				// ActivityId is compared as the string "1", the same key the activity's object
				// path uses.
				Assert.Contains (app.Server.Data.Partakes, p => p.UserId == 199 && p.ActivityId == "1");
			}
		}

		[Fact]
		public void TheCountdownGameShowsTheCountdownUntilItsStartThenTheContent ()
		{
			using (var app = new AppSession ()) {
				// Moves content 202's start to 50 seconds after now, written in UTC as "yyyy-MM-dd
				// HH:mm:ss".
				app.Server.Data.ActivityContents.Find (c => c ["id"] == "202") ["startTime"] = DateTime.UtcNow.AddSeconds (50).ToString ("yyyy-MM-dd HH:mm:ss");
				string screen = app.Run (LoggedIn (ToActivities.Concat (new[] { "tap MainManagerController/Pager/MiActivity/_Parent/2", "wait 3", "tap _Btn_Start", "wait 5", "show ARObj/TargetObj/1", "wait 60", "show ARObj/TargetObj/1" }).ToArray ()));
				// After "wait 5" about 45 seconds remain; the pattern [1-5]?[0-9] accepts any
				// seconds from 0 to 59, which leaves room for timing drift.
				Assert.Matches ("> show ARObj/TargetObj/1\n1\n  _VRTarget\n  model\n    _Animation\n    TimeText\n      Text \"0天 0:0:[1-5]?[0-9]\"", screen);
				// After "wait 60" the start has passed: the countdown model is gone and marker
				// content "0" holds one or more children, each at four spaces of indent with a
				// name free of spaces, up to the final prompt.
				Assert.Matches ("> show ARObj/TargetObj/1\n1\n  _VRTarget\n  0\n(    \\S+\n)+> quit", screen);
			}
		}

		[Fact]
		public void MarkersLoadingTogetherEachDropTheirOwnLogoAndAFullVideoAtAPlaceCloses ()
		{
			using (var app = new AppSession ()) {
				// Markers 1 and 0 are tracked with no wait between them, so both load at once.
				string screen = app.Run (LoggedIn (ToActivities.Concat (new[] { "tap MainManagerController/Pager/MiActivity/_Parent/1", "wait 3", "tap _Btn_Start", "wait 3", "track 1", "track 0", "wait 3", "show ARObj/TargetObj" }).ToArray ()));
				Assert.Matches ("TargetObj\n  0\n    Picture .*\n.*\n.*\n  1\n    New Game Object\n.*\n.*\n    Video\n", screen);
				// No LoadPanel is left anywhere in the transcript once both markers have loaded.
				Assert.DoesNotContain ("LoadPanel", screen);
				// the place's activity shows one full-screen video; closing it puts it back at its place
				app.Server.Data.ActivityContents.RemoveAll (c => c ["id"] == "202");
				// Content 201 of activity 2 is turned into a full-screen video with an Android
				// URL; content 202 was removed above, so it is the only content left.
				Dictionary<string, string> video = app.Server.Data.ActivityContents.Find (c => c ["id"] == "201");
				video ["type"] = "FullVideo";
				video ["android"] = "http://video.media-store.example/seed/act1.mp4";
				screen = app.Run (new[] { "wait 6" }.Concat (ToActivities).Concat (new[] { "tap MainManagerController/Pager/MiActivity/_Parent/2", "wait 3", "tap _Btn_Start", "wait 5", "call ARUI_Sup.OnBtnCloseVideo_Clicked", "wait", "show ARObj/TargetObj/0" }).ToArray ());
				// Neither the close call nor the wait after it prints anything.
				Assert.Contains ("> call ARUI_Sup.OnBtnCloseVideo_Clicked\n> wait\n", screen);
				// After closing, the video sits under marker 0 again.
				Assert.Contains ("> show ARObj/TargetObj/0\n0\n  _VRTarget\n  Video\n", screen);
			}
		}

		/// A picture full of detail (random pixels) as a PNG file: a good marker.
		internal static string DetailedPicture (string folder)
		{
			// One row of 64 RGB pixels is a filter byte plus 64 × 3 bytes, 193 in all, so 64 rows
			// take 12352 bytes; the seed 1 gives the same bytes on every run.
			var pixels = new byte[64 * (1 + 64 * 3)];
			new Random (1).NextBytes (pixels);
			var z = new MemoryStream ();
			using (var zs = new ZLibStream (z, CompressionLevel.Optimal, true)) {
				zs.Write (pixels, 0, pixels.Length);
			}
			var png = new MemoryStream ();
			png.Write (new byte[] { 0x89, 80, 78, 71, 13, 10, 26, 10, 0, 0, 0, 13, 73, 72, 68, 82, 0, 0, 0, 64, 0, 0, 0, 64, 8, 2, 0, 0, 0, 0, 0, 0, 0 });
			// The length field takes only the low two bytes of the compressed size; random bytes
			// barely compress, so the zlib data stays a little over 12352 bytes, well under 65536.
			png.Write (new byte[] { 0, 0, (byte)(z.Length >> 8), (byte)z.Length, 73, 68, 65, 84 });
			png.Write (z.ToArray ());
			string path = Path.Combine (folder, "camera.png");
			Directory.CreateDirectory (folder);
			File.WriteAllBytes (path, png.ToArray ());
			return path;
		}

		[Fact]
		public void TheCameraStepsOfPublishingGiveTheWizardAMarkerAPhotoAVideoAVoiceAndAModel ()
		{
			using (var app = new AppSession ()) {
				// the camera sees nothing: the marker quality is 0 and neither the capture nor the album's crop is taken
				string screen = app.Run (LoggedIn ("call AppController.ToRelease", "wait 3", "show Release/step1/_CuttingBox/_Lab_Tip", "tap Release/step1/_Btn_Capture", "wait",
					"show PromptBox(Clone)/_TitleText", "call ShowSupervise.ClosePromtBox", "tap Release/step1/_Btn_Album", "wait 2", "tap Release/_Btn_Next", "wait", "show PromptBox(Clone)/_TitleText", "show Release/step1_1",
					"tap Release/step1_1/_Btn_Save", "wait 2"));
				Assert.Contains ("_Lab_Tip \"换个地方试试\"", screen);
				// Splitting on the title gives one piece more than its occurrences, so 2 means the
				// low-quality prompt appeared twice: after the capture and after Next.
				Assert.Equal (2, screen.Split ("_TitleText \"识别图质量过低\"").Length - 1);
				// The album's picture reaches the crop step at 640×640.
				Assert.Contains ("> show Release/step1_1\nstep1_1\n  _MarkerPreview (640x640)", screen);
				// the album's marker saved before its crop is confirmed
				Assert.Single (Directory.GetFiles (Path.Combine (app.DataPath, "Gallery")));

				// the camera sees a detailed picture: a marker, then a photo, a video, a voice and a model
				app.Settings ["MIMI_CAMERA"] = DetailedPicture (app.DataPath);
				// The second run sees the detailed picture through the MIMI_CAMERA setting set
				// just above.
				screen = app.Run ("wait 6", "call AppController.ToRelease", "wait 3", "show Release/step1/_CuttingBox/_Lab_Tip", "tap Release/step1/_Btn_Capture", "wait 2", "show Release/step1_2/_MarkerPreview",
					"tap Release/_Btn_Next", "wait 2", "call RStep2.On_BtnRecordVideo_Press", "call RStep2.On_BtnRecordVideo_Release", "wait 2", "show Release/step2_1/_PicturePreview",
					"call RStep2_1.Return", "wait 2", "call RStep2.On_BtnRecordVideo_Press", "wait 2", "call RStep2.On_BtnRecordVideo_Release", "wait 2", "show Release/step2_2", "call RStep2_2.Return", "wait 2",
					"call AudioTran.OpenTran", "call AudioTran.OnSoundRecordBtnPress", "wait 3", "call AudioTran.OnSoundRecordBtnRelease", "wait", "show Release/_AudioTran/_PlayObj",
					// class 2 is opened before class 1's models arrive
					"call RStep2.On_BtnModel_Clicked", "wait 3", "tap Release/step2_3/_Model_Sup/_ClassParent/1", "tap Release/step2_3/_Model_Sup/_Btn_Back", "tap Release/step2_3/_Model_Sup/_ClassParent/2", "wait 3",
					"tap Release/step2_3/_Model_Sup/_Btn_Back", "tap Release/step2_3/_Model_Sup/_ClassParent/1", "wait 3", "tap Release/step2_3/_Model_Sup/_UnitParent/1/1_11", "wait 3",
					"tap Release/step2_3/_Model_Sup/_UnitParent/1/1_11", "wait 3", "tap Release/_Btn_Next", "wait 3", "show Release/step2_4", "show Release/ModelCamera");
				Assert.Contains ("_Lab_Tip \"对准目标物体停留一会儿\"", screen);
				Assert.Contains ("> show Release/step1_2/_MarkerPreview\n_MarkerPreview (", screen);
				Assert.Contains ("> show Release/step2_1/_PicturePreview\n_PicturePreview (", screen);
				Assert.Contains ("> show Release/step2_2\nstep2_2\n  _MediaCtrl", screen);
				// The voice was held for "wait 3" between press and release, and its shown time is
				// 3.
				Assert.Contains ("_PlayObj\n  time \"3\"\"", screen);
				Assert.Contains ("> show Release/step2_4\nstep2_4\n", screen);
				// Tapping model 1_11 twice places the model named by its content 1#11#cat under
				// the model camera.
				Assert.Contains ("ModelCamera\n  _ModelTran\n    1#11#cat\n", screen);

				// camera-only: after a video the camera can be swapped again
				screen = app.Run ("wait 6", "tap Main/Mimi", "wait", "tap mimi_Camera", "wait 3", "call RStep2.On_BtnRecordVideo_Press", "wait 1", "call RStep2.On_BtnRecordVideo_Release", "wait 2",
					"call RStep2_2.Return", "wait 2", "show Release/step2");
				// Lists step2's first children in order; the swap-camera button is among them
				// again after a video was recorded.
				Assert.Contains ("> show Release/step2\nstep2\n  _Recorder\n  _Btn_SwapCam\n  _Btn_Capture\n", screen);
			}
		}
	}
}
