/*
 * Collects what the publish wizard has gathered so far: marker, media, model, address and reminded
 * users.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 发布向导已收集的数据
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
