using UnityEngine;

namespace Torteza {
	/// <summary>
	/// Particle emitter errata.
	/// </summary>
	public static class ParticleEmitterErrata {
		/// <summary>
		/// Prewarm the specified pe.
		/// </summary>
		/// <param name="pe">Pe.</param>
		public static void prewarm (this ParticleEmitter pe)
		{
			// Advances the emitter one second at a time for its maximum particle lifetime; a
			// maxEnergy of 2.7 gives two steps.
			int count = (int) (pe.maxEnergy /1f);
			for (int i=0; i<count; i++){
				pe.Simulate(1f);
			}
		}
	}
}
