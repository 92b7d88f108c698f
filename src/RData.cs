using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// What the release wizard has gathered
/// </summary>
public class RData
{
	public RMarker Marker;
	public byte[] Audio;
	public Texture2D Picture;
	public string Video;
	public GameObject Model;
	public AddressData Address;
	public MCarveImage? CarveImage;
	public List<UserData> Remind;
}
