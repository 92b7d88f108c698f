// Stand-in for Mobile Movie Texture (Defiant Development): an alpha video on a material; it plays while it has a path and is not paused
using UnityEngine;

namespace MMT
{
	[StandIn]
	public class MobileMovieTexture : MonoBehaviour
	{
		public Material[] MovieMaterial;
		public string Path;
		public bool Pause;

		public bool IsPlaying {
			get { return !string.IsNullOrEmpty (Path) && !Pause; }
		}
	}
}
