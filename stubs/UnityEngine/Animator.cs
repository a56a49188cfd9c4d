// Stand-in for the Unity engine: Animator (Mecanim), its controller asset and AnimatorStateInfo.
// No state machine runs here: an Animator is in no state, so no state name matches.
namespace UnityEngine
{
	public class RuntimeAnimatorController : Object
	{
	}

	public struct AnimatorStateInfo
	{
		readonly string stateName;

		internal AnimatorStateInfo(string stateName)
		{
			this.stateName = stateName;
		}

		// Whether the state is the one of that name.
		public bool IsName(string name)
		{
			return stateName != null && stateName == name;
		}
	}

	public class Animator : Behaviour
	{
		public RuntimeAnimatorController runtimeAnimatorController { get; set; }

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			return new AnimatorStateInfo(null);
		}
	}
}
