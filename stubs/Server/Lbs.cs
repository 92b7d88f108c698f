// Replacement for Baidu's LBS cloud (api.map.baidu.com, geodata/v3 and geosearch/v3), as the app's LBS plugin uses it:
// the position each user's phone reports, and the users near a point
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace MimiServer
{
	public partial class Backend
	{
		/// <summary>geodata/v3/poi/create (or update): user_id stands at latitude, longitude; geodata/v3/poi/delete: user_id's position is removed;
		/// geosearch/v3/nearby: the users within radius metres (default 1000) of location "lng,lat", nearest first, each with its distance in metres.</summary>
		object LbsCloud (Request req)
		{
			string path = req.Path.TrimEnd ('/');
			if (path.EndsWith ("/poi/create") || path.EndsWith ("/poi/update")) {
				double lat, lng;
				if (req.Long ("user_id") == 0 || !TryDouble (req ["latitude"], out lat) || !TryDouble (req ["longitude"], out lng))
					return Obj ("status", 2, "message", "bad parameters");
				Data.Positions [req.Long ("user_id")] = new[] { lat, lng };
				return Obj ("status", 0);
			}
			if (path.EndsWith ("/poi/delete")) {
				Data.Positions.Remove (req.Long ("user_id"));
				return Obj ("status", 0);
			}
			if (path.EndsWith ("/geosearch/v3/nearby")) {
				string[] at = (req ["location"] ?? "").Split (',');
				double lat, lng, radius;
				if (at.Length != 2 || !TryDouble (at [1], out lat) || !TryDouble (at [0], out lng))
					return Obj ("status", 2, "message", "bad location");
				if (!TryDouble (req ["radius"], out radius))
					radius = 1000;
				List<object> contents = Data.Positions.Select (p => new { User = p.Key, Point = p.Value, Distance = Metres (lat, lng, p.Value [0], p.Value [1]) })
					.Where (p => p.Distance <= radius).OrderBy (p => p.Distance)
					.Select (p => (object)Obj ("user_id", p.User.ToString (), "location", new[] { p.Point [1], p.Point [0] }, "distance", (int)Math.Round (p.Distance))).ToList ();
				return Obj ("status", 0, "total", contents.Count, "contents", contents);
			}
			return Obj ("status", 3, "message", "no such service: " + path);
		}

		static bool TryDouble (string s, out double v)
		{
			return double.TryParse (s, NumberStyles.Float, CultureInfo.InvariantCulture, out v);
		}

		/// <summary>Great-circle distance in metres.</summary>
		static double Metres (double lat1, double lng1, double lat2, double lng2)
		{
			double r = Math.PI / 180, dLat = (lat2 - lat1) * r, dLng = (lng2 - lng1) * r;
			double a = Math.Sin (dLat / 2) * Math.Sin (dLat / 2) + Math.Cos (lat1 * r) * Math.Cos (lat2 * r) * Math.Sin (dLng / 2) * Math.Sin (dLng / 2);
			return 6371000 * 2 * Math.Atan2 (Math.Sqrt (a), Math.Sqrt (1 - a));
		}
	}
}
