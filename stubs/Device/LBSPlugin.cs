// Stand-in for the native map and location plugin (Baidu LBS): the phone stands at MIMI_LOCATION ("lat,lng"); maps are not drawn
using System;
using System.Collections.Generic;
using System.Globalization;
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

	// The real plugin publishes the user's position to Baidu's LBS cloud and asks it for the users near it. That cloud
	// holds other phones' positions, which are not here: no user is near.
	public static void GetNearbyPeople (string userId)
	{
		Raise (() => GetNearbyFinshed, "[]");
	}

	// Removes the user's position from the LBS cloud.
	public static void ClearUser ()
	{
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
