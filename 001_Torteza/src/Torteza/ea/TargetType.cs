/*
 * Defines two target choices: single, set explicitly to zero, and all, which follows as one.
 */
using UnityEngine;

using Torteza.ea;

namespace Torteza.ea {
	public enum TargetType {
		single = 0,
		all,
	};

}
