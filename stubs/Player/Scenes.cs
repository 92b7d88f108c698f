// Stand-in for Unity's scene and prefab files: the root objects of each scene with the app scripts on them, and the script of each prefab not named like it
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MimiPlayer
{
	public static class Scenes
	{
		/// The prefabs whose script is not named like them (the others carry the script of their name, when there is one).
		static readonly Dictionary<string, Type> prefabs = new Dictionary<string, Type> {
			{ "Common", typeof (MasterPage) },
			{ "CheckUpdate", typeof (CheckUpdateManager) },
			// the pages of page.json that MainManagerController loads from Pager/<name>
			{ "Pager/Home", typeof (HomeMimiController) },
			{ "Pager/Discovery", typeof (DiscoveryPage) },
			{ "Pager/Integral", typeof (IntegralPage) },
			{ "Pager/Me", typeof (MePage) },
			{ "Pager/AR", typeof (ARPage) },
			{ "Pager/AddNewFriend", typeof (AddFriendsManager) },
			{ "Pager/Age", typeof (TranUserInfo) },
			{ "Pager/Email", typeof (TranUserInfo) },
			{ "Pager/HeadPortrait", typeof (TranUserInfo) },
			{ "Pager/NickName", typeof (TranUserInfo) },
			{ "Pager/Sex", typeof (TranUserInfo) },
			{ "Pager/Signature", typeof (TranUserInfo) },
			{ "Pager/Area", typeof (AreaPage) },
			{ "Pager/BeautifulWoman", typeof (BeautifulWomanPage) },
			{ "Pager/BindAccount", typeof (BindAccountManager) },
			{ "Pager/Details", typeof (DetailsManager) },
			{ "Pager/EnterprisePromotion", typeof (RecommendUser) },
			{ "Pager/UserRecommendation", typeof (RecommendUser) },
			{ "Pager/FailMimi", typeof (FailMimiManager) },
			{ "Pager/Forward", typeof (ForwardController) },
			{ "Pager/Friend", typeof (FriendsPage) },
			{ "Pager/Marbury", typeof (MarburyPage) },
			{ "Pager/MissAsia", typeof (MissAsiaPage) },
			{ "Pager/MobileContacts", typeof (MobileContactsManager) },
			{ "Pager/ModifyPwd", typeof (ModifyPwdManager) },
			{ "Pager/Order", typeof (OrderPage) },
			{ "Pager/OtherPeople", typeof (OtherManager) },
			{ "Pager/SearchFriend", typeof (FindNewFriendManager) },
			{ "Pager/SignUp", typeof (MySignUpPage) },
			{ "Pager/UserInfo", typeof (SelfUserInfoManager) },
			{ "Pager/WebView", typeof (WebViewPage) },
			{ "Pager/WriteComment", typeof (WriteCommentController) },
			// the prefabs of Resources/Prefabs
			{ "Prefabs/TipUI", typeof (TipCtrl) },
			{ "Prefabs/CircleLoadingObj", typeof (loadingCtrl) },
			{ "Prefabs/FillLoadingObj", typeof (loadingCtrl) },
			{ "Prefabs/Preview", typeof (TexturePreview) },
			{ "Prefabs/RegionalChoice", typeof (RegionalChoiceSupervise) },
			{ "Prefabs/DateChoice", typeof (DateChoiceSupervise) },
			{ "Prefabs/PraiseItem", typeof (ReviewItem) },
			{ "Prefabs/MyReviewItem", typeof (ReviewItem) },
			{ "Prefabs/MobileItem", typeof (MobileContactItem) },
			{ "Prefabs/CaptureObj", typeof (CaptureController) },
			{ "Prefabs/ARObj", typeof (ARUI_Sup) },
			{ "Prefabs/AR/TrackObject", typeof (TrackableScript) },
			{ "Prefabs/AR/LBSTrackObject", typeof (LBSTrackableScript) },
			{ "Prefabs/AR/WebPage", typeof (TranObjCtrl) },
			{ "Prefabs/VideoPlayerUI", typeof (MediaPlayerCtrl) },
			{ "Prefabs/Release/carveImage", typeof (MMT.MobileMovieTexture) }
		};

		/// EngineLoop.PrefabScript: the script of a prefab path, null for the rule by name.
		public static Type PrefabScript (string path)
		{
			Type t;
			return prefabs.TryGetValue (path, out t) ? t : null;
		}

		/// EngineLoop.SceneBuilder: builds the root objects of the scene. They are made inactive and woken together at the end, as Unity wakes a loaded scene.
		public static void Build (string scene)
		{
			var roots = new List<GameObject> ();
			switch (scene) {
			case "Init":
				roots.Add (Make (null, "DB", true, typeof (DBHelper)));
				// MimiPush keeps its object across scenes (DontDestroyOnLoad): the user signed in here (User.Me), the language and the back key live on with it
				roots.Add (Make (null, "MimiPush", true, typeof (MimiPush), typeof (User), typeof (LanguageSupervise), typeof (AppController)));
				roots.Add (Make (null, "ShowSupervise", true, typeof (ShowSupervise)));
				roots.Add (Make (null, "InitController", true, typeof (InitController)));
				break;
			case "Guide":
				roots.Add (Make (null, "GuideController", true, typeof (GuideController)));
				break;
			case "Login":
				roots.Add (Make (null, "ShowSupervise", true, typeof (ShowSupervise)));
				roots.Add (Login ());
				break;
			case "Main":
				roots.Add (Make (null, "ShowSupervise", true, typeof (ShowSupervise)));
				roots.Add (Make (null, "Mimi", true, typeof (Mimi)));
				roots.Add (Make (null, "MimiClock", true, typeof (MimiClock)));
				roots.Add (Make (null, "MainManagerController", true, typeof (MainManagerController)));
				GameObject main = Make (null, "Main", true);
				foreach (string tab in new[] { "Home", "Discovery", "Mimi", "Integral", "Me" }) {
					Make (main, tab, true);
				}
				main.AddComponent<Main> ();
				roots.Add (main);
				break;
			case "Release":
				roots.Add (Make (null, "ShowSupervise", true, typeof (ShowSupervise)));
				// the phone's gallery answers the object of this name
				roots.Add (Make (null, "TextureSupervise", true, typeof (TextureSupervise)));
				roots.Add (Release ());
				break;
			}
			foreach (GameObject root in roots) {
				root.SetActive (true);
			}
		}

		/// The login scene: LoginController and its panels, which open when their buttons are pressed.
		static GameObject Login ()
		{
			GameObject login = Make (null, "Login", true);
			Make (login, "_LoginUIObj", false);
			Make (login, "_ForgetPwdUIObj", false, typeof (ForgetPwd));
			Make (login, "_AreaUIObj", false, typeof (AreaPrefix));
			Make (login, "_UserAgreementUIObj", false, typeof (UserAgreement));
			Make (login, "_BindAccountUIObj", false, typeof (BindAccount));
			GameObject register = Make (login, "_RegisterUIObj", false);
			Register reg = register.AddComponent<Register> ();
			reg._StepData.Add (new StepData (Step.Step1, Make (register, "Step1", false), "", false));
			reg._StepData.Add (new StepData (Step.Step2, Make (register, "Step2", false), "", false));
			// the logo moves when the login button is pressed
			Make (login, "_LogoObj", true).AddComponent<TweenPosition> ().enabled = false;
			login.AddComponent<LoginController> ();
			login.AddComponent<Login> ();
			return login;
		}

		/// The release scene: RStepAssistant and its steps, each step on its own panel, shown when the step runs.
		static GameObject Release ()
		{
			GameObject release = Make (null, "Release", true);
			RStepAssistant assistant = release.AddComponent<RStepAssistant> ();
			AddStep (assistant, typeof (RStep1), RStep.step1, RStep.step1_2, MimiCamera.CameraType.QUALIFY);
			AddStep (assistant, typeof (RStep1_1), RStep.step1_1, RStep.step1_2, MimiCamera.CameraType.None);
			AddStep (assistant, typeof (RStep1_2), RStep.step1_2, RStep.step2, MimiCamera.CameraType.None);
			AddStep (assistant, typeof (RStep2), RStep.step2, RStep.step2_1, MimiCamera.CameraType.RECORD);
			AddStep (assistant, typeof (RStep2_1), RStep.step2_1, RStep.step2_5, MimiCamera.CameraType.None);
			AddStep (assistant, typeof (RStep2_2), RStep.step2_2, RStep.step2_5, MimiCamera.CameraType.None);
			AddStep (assistant, typeof (RStep2_3), RStep.step2_3, RStep.step2_4, MimiCamera.CameraType.None);
			AddStep (assistant, typeof (RStep2_4), RStep.step2_4, RStep.step2_5, MimiCamera.CameraType.None);
			return release;
		}

		static void AddStep (RStepAssistant assistant, Type script, RStep step, RStep next, MimiCamera.CameraType cam)
		{
			GameObject ui = Make (assistant.gameObject, step.ToString (), false);
			var sup = (RStepSupervise)ui.AddComponent (script);
			sup._RStepData = new RStepData { STEP = step, NextStep = next, UI = ui, Tip = "", Cam = cam };
			assistant._RStepSup.Add (sup);
		}

		/// An object (a root when parent is null) with those scripts; a root is made inactive until the scene is built.
		static GameObject Make (GameObject parent, string name, bool active, params Type[] scripts)
		{
			var go = new GameObject (name);
			if (parent == null) {
				go.SetActive (false);
			} else {
				go.transform.SetParent (parent.transform, false);
				go.SetActive (active);
			}
			foreach (Type t in scripts) {
				go.AddComponent (t);
			}
			return go;
		}
	}
}
