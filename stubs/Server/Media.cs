// Replacement for Mimi's backend server: the media store (*.media-store.example): PUT keeps the bytes under host and key, GET returns them
using System.IO;

namespace MimiServer
{
	public partial class Backend
	{
		/// <summary>PUT (or POST) /key stores the body; GET /key returns it, ignoring any query (?imageView2/..., |watermark/...).</summary>
		Reply MediaStore (Request req, string host)
		{
			string key = host + req.Path;
			if (req.Path.Length <= 1)
				return Text (400, "no key");
			if (req.Method == "PUT" || req.Method == "POST") {
				Data.Media [key] = req.Body;
				return Json (Obj ("key", req.Path.Substring (1)));
			}
			byte[] bytes;
			if (!Data.Media.TryGetValue (key, out bytes))
				return Text (404, "not found: " + key);
			return new Reply { Body = bytes, Type = ContentType (req.Path) };
		}

		static string ContentType (string path)
		{
			switch (Path.GetExtension (path).ToLowerInvariant ()) {
				case ".png": return "image/png";
				case ".jpg": case ".jpeg": return "image/jpeg";
				case ".xml": return "text/xml; charset=utf-8";
				case ".mp4": return "video/mp4";
				case ".mp3": return "audio/mpeg";
				default: return "application/octet-stream";
			}
		}
	}
}
