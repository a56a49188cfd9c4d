// Stand-in for the Unity engine (UnityEngine.SocialPlatforms.IAchievement): named by the game, no member is used.
namespace UnityEngine.SocialPlatforms
{
	public interface IAchievement
	{
	}
}
