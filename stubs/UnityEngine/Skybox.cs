// Stand-in for the Unity engine: Skybox, the sky material of a camera; nothing is drawn, the values are kept.
namespace UnityEngine
{
	public class Skybox : Behaviour
	{
		public Material material { get; set; }
	}
}
