using System.IO;
using System.Linq;
using MimiServer;
using Xunit;

namespace Mimi.Tests
{
	public class AccountTests
	{
		/// <summary>
		/// The server hands out this code for every request, so the tests can type it.
		/// </summary>
		const string Code = "246810";

		/// <summary>
		/// Shared by all tests, so these arrays must not be changed. Steps copies them.
		/// </summary>
		static readonly string[] LoggedIn = AppSession.LoggedIn ();
		static readonly string[] ToSetting = { "call MainManagerController.NewPage Setting", "wait" };
		static readonly string[] LogOut = { "call MimiSettingManager.OnLogout", "wait", "call DialogBox.OnConfirmBtnClicked", "wait 2", "scene" };

		/// The phone's clock set to that many hours ahead of UTC (the app times its codes with the wall clock, which wait does not move).
		static string[] Clock (int hours)
		{
			// In Etc/GMT names the sign is reversed: Clock(3) gives Etc/GMT-3, which is UTC+3.
			// ClearCachedData makes TimeZoneInfo.Local read TZ again.
			return new[] { "call System.Environment.SetEnvironmentVariable TZ Etc/GMT-" + hours, "call System.TimeZoneInfo.ClearCachedData" };
		}

		/// The scene printed by the last scene command.
		static string LastScene (string screen)
		{
			// 8 is the length of "> scene\n". The screen needs at least one scene command,
			// followed by a newline after the scene name.
			string s = screen.Substring (screen.LastIndexOf ("> scene\n") + 8);
			return s.Substring (0, s.IndexOf ('\n'));
		}

		static string[] Steps (params string[][] parts)
		{
			// Joins the step lists in the order given.
			return parts.SelectMany (p => p).ToArray ();
		}

		static AppSession App ()
		{
			var app = new AppSession ();
			app.Server.Data.FixedSmsCode = Code;
			return app;
		}

		/// Register: the code (the server checks the one typed), the server's errors, step 2 with a head picture, then the app logs in and fetches the home feed.
		[Fact]
		public void RegisterThenLogsInToTheHomeFeed ()
		{
			using (var app = App ()) {
				// 111111 is a wrong code and marbury is a taken name, so the first submit shows
				// both errors.
				string screen = app.Run (Steps (AppSession.ToLogin, new[] {
					"call LoginController.OnGoToRegisterBtnClicked", "wait",
					"tap btn_GetArea", "wait", "tap PhonePrefix(Clone)", "wait",
					"type PhoneInput 13800138000", "tap btn_GetCode", "wait", "show CodeTimeTip",
					"type CodeInput 111111", "type MimiInput marbury", "type PwdInput secret123", "tap UserToggle", "tap btn_submit", "wait", "show error",
					"type CodeInput " + Code, "tap btn_submit", "wait", "show error",
					"type MimiInput newbie1", "tap btn_submit", "wait",
					"tap _HeadUITex", "wait", "tap 从相册选择", "wait 2",
					"type NickNameInput Newbie", "type EmailInput new@example.com", "type AgeInput 20", "type InfoInput hello",
					"tap SexInput", "wait", "tap 女", "wait", "tap btn_submit", "wait 3", "scene", "pages" }));
				// The resend countdown has just started, so it shows 60 down to 58.
				Assert.Matches ("> show CodeTimeTip\nCodeTimeTip \"(60|59|58)\"\"", screen);
				Assert.Contains ("error \"该淘密号已被注册\\n验证码错误或已过期\\n\"", screen);
				// With the right code, only the taken-name error is left.
				Assert.Contains ("error \"该淘密号已被注册\\n\"", screen);
				Assert.Contains ("> scene\nMain\n> pages\nHome\n", screen);
				MimiServer.User u = app.Server.Data.Users.Single (x => x.Username == "newbie1");
				// The country comes from the tapped phone prefix, and the picked sex is stored as
				// "2".
				Assert.Equal (new[] { "secret123", "13800138000", "86", "Newbie", "new@example.com", "20", "2", "hello" },
					new[] { u.Password, u.Phone, u.Country, u.Nickname, u.Email, u.Age, u.Sex, u.Profiles });
				Assert.StartsWith ("http://head.media-store.example/", u.Head);
				Assert.True (app.Server.Data.Media.ContainsKey (u.Head.Substring (7)));
				Assert.Equal (u.Id.ToString (), app.PlayerPref ("MimiUser"));
				Assert.Contains ("/mimi/dynamic/downPull " + u.Id, app.Server.Calls);
			}
		}

		/// Log in: empty fields and a wrong password each show their tip and stay on Login; the right one stores the user and opens Home.
		[Fact]
		public void LoginStoresTheUserAndOpensHome ()
		{
			using (var app = App ()) {
				string screen = app.Run (Steps (AppSession.ToLogin, new[] {
					"call LoginController.OnToLoginBtnClicked", "wait", "call LoginController.OnLoginBtnClicked", "show TipUI(Clone)", "wait 3",
					"type _UserInput marbury", "type _PasswordInput wrong", "call LoginController.OnLoginBtnClicked", "wait", "show TipUI(Clone)", "scene", "wait 3" },
					AppSession.LogIn ("marbury", "marbury199"), new[] { "scene", "pages" }));
				// The same tip text shows twice, for the empty fields and for the wrong password.
				Assert.Equal (2, screen.Split ("_TipText \"用户名或密码错误\"").Length - 1);
				Assert.Contains ("> scene\nLogin\n", screen);
				Assert.Contains ("> scene\nMain\n> pages\nHome\n", screen);
				Assert.Equal ("199", app.PlayerPref ("MimiUser"));
				Assert.Equal ("marbury", app.PlayerPref ("LoginName"));
				// The stored token must be one the server issued to user 199.
				Assert.Contains (app.PlayerPref ("UserToken"), app.Server.Data.FindUser (199).Tokens);
				Assert.Equal ("marbury", app.Sql ("select username from User where id = 199"));
			}
		}

		/// QQ sign-in of an account not bound yet: binding an existing Mimi account logs it in; later the bound account logs in at once.
		[Fact]
		public void ThirdPartyLoginBindsAnAccountThenLogsIn ()
		{
			using (var app = App ()) {
				string screen = app.Run (Steps (AppSession.ToLogin, new[] {
					"tap Login/_ThirdPartyLoginObj/QQ", "wait", "show TipUI(Clone)", "tap btn_BindAccount", "wait",
					"type Login/_BindAccountUIObj/MimiInput marbury", "type Login/_BindAccountUIObj/PasswordInput marbury199",
					"tap Login/_BindAccountUIObj/Btn_Submit", "wait 3", "scene" }));
				Assert.Contains ("该账号尚未绑定", screen);
				Assert.Contains ("> scene\nMain\n", screen);
				Binding b = Assert.Single (app.Server.Data.Bindings);
				// Type "1" is what the QQ button binds. A WeChat binding is "0", as added in
				// BoundAccountsInSettings.
				Assert.Equal (new object[] { 199L, "1" }, new object[] { b.UserId, b.Type });
				// The second Run continues the same session: log out, then QQ again.
				screen = app.Run (Steps (new[] { "wait 6" }, ToSetting, LogOut, new[] { "tap Login/_ThirdPartyLoginObj/QQ", "wait 3", "scene" }));
				Assert.Contains ("> scene\nLogin\n", screen);
				// After logging out, the bound QQ account goes straight to Main.
				Assert.Equal ("Main", LastScene (screen));
				Assert.Equal ("199", app.PlayerPref ("MimiUser"));
			}
		}

		/// Forgot password: a wrong code shows its label; the right one resets the password: the old one fails, the new one logs in.
		[Fact]
		public void ForgotPasswordResetsItByPhone ()
		{
			using (var app = App ()) {
				// The phone must match the one typed below, so the reset finds user 199.
				app.Server.Data.FindUser (199).Phone = "13900139000";
				string screen = app.Run (Steps (AppSession.ToLogin, new[] {
					"call LoginController.OnGoToForgetPwdBtnClicked", "wait", "type PhoneInput 13900139000", "tap btn_GetCode", "wait",
					"type CodeInput 111111", "type PwdInput another123", "tap btn_submit", "wait", "show CodeInput",
					"type CodeInput " + Code, "tap btn_submit", "wait", "show PromptBox(Clone)", "call PromptBox.OnConfirmBtnClicked", "wait",
					"call LoginController.OnToLoginBtnClicked", "wait", "type _UserInput marbury", "type _PasswordInput marbury199",
					"call LoginController.OnLoginBtnClicked", "wait", "show TipUI(Clone)", "scene", "type _PasswordInput another123",
					"call LoginController.OnLoginBtnClicked", "wait 3", "scene" }));
				Assert.Contains ("error \"验证码错误！\"", screen);
				Assert.Contains ("_TipText \"密码已重置，请使用新密码登录\"", screen);
				// The old password fails right after the reset.
				Assert.Contains ("_TipText \"用户名或密码错误\"\n> scene\nLogin\n", screen);
				Assert.Equal ("Main", LastScene (screen));
				Assert.Equal ("another123", app.Server.Data.FindUser (199).Password);
			}
		}

		/// Change password in settings: a wrong old password shows its label; the right one changes it and logs out to Login.
		[Fact]
		public void ChangePasswordLogsOut ()
		{
			using (var app = App ()) {
				string screen = app.Run (Steps (LoggedIn, ToSetting, new[] {
					"call MimiSettingManager.OnModifyPwd", "wait", "type _OPwdInput wrongpass1", "type _NPwdInput newpass123", "type _CPwdInput newpass123",
					"call ModifyPwdManager.OnSubmitBtnClicked", "wait", "show _OPwdInput", "type _OPwdInput marbury199",
					"call ModifyPwdManager.OnSubmitBtnClicked", "wait", "call PromptBox.OnConfirmBtnClicked", "wait 2", "scene" }));
				Assert.Contains ("error \"密码错误，请重新输入\"", screen);
				Assert.Equal ("Login", LastScene (screen));
				Assert.Equal ("newpass123", app.Server.Data.FindUser (199).Password);
				// Changing the password clears the stored user as logging out does.
				Assert.Equal ("", app.PlayerPref ("MimiUser"));
			}
		}

		/// Log out: scene Login, MimiUser gone, and the next start shows Login.
		[Fact]
		public void LogoutShowsLoginNowAndAtTheNextStart ()
		{
			using (var app = App ()) {
				Assert.Equal ("Login", LastScene (app.Run (Steps (LoggedIn, ToSetting, LogOut))));
				Assert.Equal ("", app.PlayerPref ("MimiUser"));
				Assert.Contains ("> scene\nLogin\n", app.Run ("wait 3", "scene"));
			}
		}

		/// Bound accounts: the server's bindings show (a bound WeChat asks to unbind), unbinding and binding QQ change them.
		[Fact]
		public void BoundAccountsInSettings ()
		{
			using (var app = App ()) {
				// A WeChat binding already there, so the WeChat button offers to unbind.
				app.Server.Data.Bindings.Add (new Binding { UserId = 199, Type = "0", OpenId = "wx-199" });
				string screen = app.Run (Steps (LoggedIn, ToSetting, new[] {
					"call MimiSettingManager.OnBindAccount", "wait", "tap WEIXIN", "wait", "show DialogBox(Clone)", "call DialogBox.OnConfirmBtnClicked", "wait",
					"show TipUI(Clone)", "wait 3", "tap QQ", "wait 2", "show TipUI(Clone)" }));
				Assert.Contains ("_TipText \"确定解除绑定吗？\"", screen);
				Assert.Contains ("_TipText \"解除绑定成功\"", screen);
				Assert.Contains ("_TipText \"绑定成功\"", screen);
				Binding b = Assert.Single (app.Server.Data.Bindings);
				// Only the QQ binding of user 199 is left after the unbind and the bind.
				Assert.Equal (new object[] { 199L, "1" }, new object[] { b.UserId, b.Type });
			}
		}

		/// Settings: Traditional Chinese is kept, the cache is cleared but for uploads, updates are checked, the agreement is shown.
		[Fact]
		public void SettingsLanguageCacheUpdatesAndAgreement ()
		{
			using (var app = App ()) {
				string screen = app.Run (Steps (LoggedIn, ToSetting, new[] {
					"call MimiSettingManager.TraditionalOn", "call MimiSettingManager.OnCheckUpdate", "wait", "show PromptBox(Clone)", "call PromptBox.OnConfirmBtnClicked",
					"call MimiSettingManager.OnUserAgreement", "wait", "show UserAgreement" }));
				Assert.Contains ("_TipText \"当前已是最新版本\"", screen);
				Assert.Contains ("contentLab \"咪咪用户协议", screen);
				Assert.Equal ("1", app.PlayerPref ("Language"));
				// Raised only after the first check, so the first check finds no newer version and
				// the second finds 2.2.0.
				app.Server.Data.Versions.ForEach (v => v ["versionNo"] = "2.2.0");
				// Clearing the cache must remove Model but keep UploadDynamic.
				Directory.CreateDirectory (app.DataPath + "/mimi/UploadDynamic");
				Directory.CreateDirectory (app.DataPath + "/mimi/Model");
				screen = app.Run (Steps (new[] { "wait 3", "call DialogBox.OnCancelBtnClicked", "wait 6" }, ToSetting, new[] {
					"show Setting", "call MimiSettingManager.OnClearCache", "wait", "call DialogBox.OnConfirmBtnClicked", "wait", "show TipUI(Clone)",
					"call MimiSettingManager.OnCheckUpdate", "wait", "show DialogBox(Clone)" }));
				// The button to turn Traditional off shows that the setting was kept.
				Assert.Contains ("_BtnOffTraditionnal\n", screen);
				Assert.Contains ("_TipText \"缓存已清除\"", screen);
				// Searched only from the update check on, so an earlier tip in this run does not
				// count.
				Assert.Contains ("_TipText \"新版本2.2.0已发布，请确定更新！\"", screen.Substring (screen.IndexOf ("OnCheckUpdate")));
				Assert.False (Directory.Exists (app.DataPath + "/mimi/Model"));
				Assert.True (Directory.Exists (app.DataPath + "/mimi/UploadDynamic"));
			}
		}

		/// A code is good for ten minutes by the phone's clock: register and forgot password each show their expired tip after that.
		[Fact]
		public void CodesExpireAfterTenMinutes ()
		{
			using (var app = App ()) {
				app.Server.Data.FindUser (199).Phone = "13900139000";
				string screen = app.Run (Steps (AppSession.ToLogin, new[] {
					"call LoginController.OnGoToRegisterBtnClicked", "wait", "type PhoneInput 13800138000", "tap btn_GetCode", "wait",
					"type CodeInput " + Code, "type MimiInput newbie1", "type PwdInput secret123", "tap UserToggle" }, Clock (1), new[] {
					"tap btn_submit", "show TipUI(Clone)", "call LoginController.OnReturn", "call LoginController.OnGoToForgetPwdBtnClicked", "wait",
					"type PhoneInput 13900139000", "tap btn_GetCode", "wait", "type CodeInput " + Code, "type PwdInput another123" }, Clock (3),
					new[] { "tap btn_submit", "wait", "show CodeInput" }));
				Assert.Contains ("_TipText \"验证码已过期，请重新获取\"", screen);
				Assert.Contains ("error \"验证码已过期！\"", screen);
				// The expired code must leave no account and no password change.
				Assert.DoesNotContain (app.Server.Data.Users, u => u.Username == "newbie1");
				Assert.Equal ("marbury199", app.Server.Data.FindUser (199).Password);
			}
		}

		/// Register and bind from a QQ sign-in, skipping step 2: the new account is bound and logged in.
		[Fact]
		public void RegisterAndBindThenSkipLogsIn ()
		{
			using (var app = App ()) {
				string screen = app.Run (Steps (AppSession.ToLogin, new[] {
					"tap Login/_ThirdPartyLoginObj/QQ", "wait", "show Login/_RegisterUIObj/_Title", "type PhoneInput 13700137000", "tap btn_GetCode", "wait",
					"type CodeInput " + Code, "type MimiInput qqfan", "type PwdInput secret123", "tap UserToggle", "tap btn_submit", "wait",
					"tap btn_skip", "wait 3", "scene" }));
				Assert.Contains ("_Title \"注册绑定\"", screen);
				Assert.Equal ("Main", LastScene (screen));
				MimiServer.User u = app.Server.Data.Users.Single (x => x.Username == "qqfan");
				// The only binding belongs to the account just registered.
				Assert.Equal (u.Id, Assert.Single (app.Server.Data.Bindings).UserId);
				Assert.Equal (u.Id.ToString (), app.PlayerPref ("MimiUser"));
			}
		}
	}
}
