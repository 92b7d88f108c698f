/*
 * Holds one mimi's identifiers and its marker, preview and thumbnail textures, kept as loaded so
 * they can be reused without loading again.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 米米的识别图贴图，加载后缓存
/// </summary>
public class MimiMarker
{
	public string ID;
	public string UID;
	public List<Texture2D> MarkerTex;
	public List<Texture2D> PreviewTex;
	public List<Texture2D> ThumbnailTex;

	public MimiMarker (string id, string uid, List<Texture2D> markerTex, List<Texture2D> previewTex, List<Texture2D> thumbnailTex)
	{
		ID = id;
		UID = uid;
		MarkerTex = markerTex;
		PreviewTex = previewTex;
		ThumbnailTex = thumbnailTex;
	}
}
