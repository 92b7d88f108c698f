// Stand-in for the native map and location plugin (Baidu LBS): the phone stands at MIMI_LOCATION ("lat,lng"); maps are not drawn;
// nearby people come from the LBS cloud (api.map.baidu.com, answered by the server replacement through the proxy)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using UnityEngine;

public static class LBSPlugin
{
	// Navigation or map pages closed: "MimiNavi" (arrived, open the post) or "LBSMap".
	public static event Action<string> GetFinshedResult;
	// The address picked on the map: {city, name, Longitude, Latitude}.
	public static event Action<string> GetAddressFinshed;
	// The phone's location: "lat,lng".
	public static event Action<string> GetLocationFinished;
	// The post (mid) the user tapped on the nearby-posts map.
	public static event Action<string> GetNearbyMimiFinshed;
	// Users near the phone, from the LBS cloud: [{uid, distance}].
	public static event Action<string> GetNearbyFinshed;

	// What the map shows: the nearby posts (the JSON the app handed over) and the last point opened.
	public static string NearbyMimiList;
	public static string OpenedPosition;

	static string Location {
		get {
			string location = Environment.GetEnvironmentVariable ("MIMI_LOCATION");
			return string.IsNullOrEmpty (location) ? "22.543099,114.057868" : location;
		}
	}

	// The route to the post is shown; the user follows it and opens the post.
	public static void StartPathPlanning (double latitude, double longitude)
	{
		OpenedPosition = Point (latitude, longitude);
		Raise (() => GetFinshedResult, "MimiNavi");
	}

	public static void GetLocation ()
	{
		Raise (() => GetLocationFinished, Location);
	}

	// Shows the posts on the map; the player picks one with PickMimi.
	public static void NearbyMimi (string json)
	{
		NearbyMimiList = json;
	}

	// The user taps a post on the nearby-posts map (a hook for the player).
	public static void PickMimi (string id)
	{
		Raise (() => GetNearbyMimiFinshed, id);
	}

	public static void OpenPostion (double latitude, double longitude)
	{
		OpenedPosition = Point (latitude, longitude);
	}

	// The user picks the place where the phone stands: no street names are known, so the place is named by its coordinates.
	public static void SelectAddress (int mode)
	{
		string[] point = Location.Split (',');
		Dictionary<string, object> address = new Dictionary<string, object> {
			{ "city", "GPS" },
			{ "name", Location },
			{ "Longitude", point[1].Trim () },
			{ "Latitude", point[0].Trim () }
		};
		Raise (() => GetAddressFinshed, MiniJSON.Json.Serialize (address));
	}

	// The LBS cloud the real plugin talks to (Baidu's geodata and geosearch services), reached like every other service; the search radius in metres.
	const string Cloud = "http://api.map.baidu.com/";
	const int Radius = 10000;
	static string publishedUser;

	// Publishes the user's position to the LBS cloud, then asks it for the users near it (the user left out): [{uid, distance}], "" when the cloud fails.
	public static void GetNearbyPeople (string userId)
	{
		string[] point = Location.Split (',');
		string lat = point[0].Trim (), lng = point[1].Trim ();
		publishedUser = userId;
		Send (HttpMethod.Post, Cloud + "geodata/v3/poi/create", new Dictionary<string, string> { { "user_id", userId }, { "latitude", lat }, { "longitude", lng } }, created => {
			if (created == null) {
				Raise (() => GetNearbyFinshed, "");
				return;
			}
			Send (HttpMethod.Get, Cloud + "geosearch/v3/nearby?location=" + lng + "," + lat + "&radius=" + Radius, null, found => {
				var near = new List<object> ();
				var answer = found == null ? null : MiniJSON.Json.Deserialize (found) as Dictionary<string, object>;
				if (answer == null || !(answer ["contents"] is List<object>)) {
					Raise (() => GetNearbyFinshed, "");
					return;
				}
				foreach (Dictionary<string, object> poi in (List<object>)answer ["contents"]) {
					if (poi ["user_id"].ToString () != userId) {
						near.Add (new Dictionary<string, object> { { "uid", poi ["user_id"].ToString () }, { "distance", poi ["distance"].ToString () } });
					}
				}
				Raise (() => GetNearbyFinshed, MiniJSON.Json.Serialize (near));
			});
		});
	}

	// Removes the user's position from the LBS cloud.
	public static void ClearUser ()
	{
		if (publishedUser != null) {
			Send (HttpMethod.Post, Cloud + "geodata/v3/poi/delete", new Dictionary<string, string> { { "user_id", publishedUser } }, answer => { });
		}
	}

	// One call to the cloud; done gets the answer's text (null when it failed) on the frame loop.
	static void Send (HttpMethod method, string url, Dictionary<string, string> form, Action<string> done)
	{
		EngineLoop.BeginRequest ();
		System.Threading.Tasks.Task.Run (async () => {
			string text = null;
			try {
				var message = new HttpRequestMessage (method, url);
				if (form != null) {
					message.Content = new FormUrlEncodedContent (form);
				}
				using (HttpResponseMessage answer = await EngineLoop.Http.SendAsync (message)) {
					if (answer.IsSuccessStatusCode) {
						text = await answer.Content.ReadAsStringAsync ();
					}
				}
			} catch (Exception) {
			}
			EngineLoop.Post (() => {
				try {
					done (text);
				} finally {
					EngineLoop.EndRequest ();
				}
			});
		});
	}

	static string Point (double latitude, double longitude)
	{
		return latitude.ToString (CultureInfo.InvariantCulture) + "," + longitude.ToString (CultureInfo.InvariantCulture);
	}

	// Raises the event on the frame loop, with the handlers registered then.
	static void Raise (Func<Action<string>> handlers, string result)
	{
		EngineLoop.Post (() => {
			Action<string> a = handlers ();
			if (a != null) {
				a (result);
			}
		});
	}
}
