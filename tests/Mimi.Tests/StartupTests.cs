/*
 * Startup tests, each driving a fresh AppSession with scripted commands and checking its echoed
 * output, player prefs or database.
 */
using System.IO;
using Xunit;

namespace Mimi.Tests
{
	public class StartupTests
	{
		[Fact]
		public void FirstRunShowsTheGuideThenLogin ()
		{
			using (var app = new AppSession ()) {
				// Each command's output follows its echoed "> command" line; the script prints the
				// scene before and after calling the guide's handler, and the asserts expect both
				// Guide and Login.
				string screen = app.Run ("wait 3", "scene", "call GuideController.OnGotoMimi", "wait 2", "scene");
				Assert.Contains ("> scene\nGuide\n", screen);
				Assert.Contains ("> scene\nLogin\n", screen);
				Assert.Equal ("2.1.0", app.PlayerPref ("LastOpen"));
			}
		}

		[Fact]
		public void LoggedInUserStartsOnTheHomePage ()
		{
			using (var app = new AppSession ()) {
				Assert.Contains ("> scene\nMain\n", app.Run (AppSession.LoggedIn ("scene")));
				Assert.Equal ("199", app.PlayerPref ("MimiUser"));
				// A second Run on the same session continues it, expecting Home after six more
				// waits.
				Assert.Contains ("> pages\nHome\n", app.Run ("wait 6", "pages"));
			}
		}

		/// A start after one whose copy of the bundled database failed (an empty file left) copies it again.
		[Fact]
		public void AnEmptyDatabaseLeftByAFailedCopyIsCopiedAgain ()
		{
			using (var app = new AppSession ()) {
				Directory.CreateDirectory (app.DataPath + "/data");
				// A zero-length file at the database path fails the assert below unless startup
				// replaces it.
				File.WriteAllBytes (app.DataPath + "/data/dbmimi_v5.db", new byte[0]);
				app.Run ("wait 3");
				Assert.Equal ("1", app.Sql ("select count(*) from sqlite_master where name = 'User'"));
			}
		}

		[Fact]
		public void NewerVersionOnTheServerOffersAnUpdate ()
		{
			using (var app = new AppSession ()) {
				// Every server version entry is set higher than the 2.1.0 the first test records.
				app.Server.Data.Versions.ForEach (v => v ["versionNo"] = "2.2.0");
				Assert.Contains ("新版本2.2.0", app.Run ("wait 3", "show"));
			}
		}
	}
}
