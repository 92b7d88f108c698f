using UnityEngine;

/// <summary>
/// A carve image: an alpha video sticker with its sound
/// </summary>
public struct MCarveImage
{
	public GameObject Obj;
	//Path of the movie
	public string Video;
	public AudioClip Audio;
}
