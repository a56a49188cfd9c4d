/*
 * Wraps one spawned effect GameObject; Destroy removes it and nulls Obj, so later calls do
 * nothing.
 */
using UnityEngine;

namespace Torteza.ea
{
    public class EffectObject
    {
        public GameObject Obj;


        public EffectObject(GameObject obj)
        {
            Obj = obj;
        }

        public void Destroy() {
			if(Obj != null) {
				GameObject.Destroy(Obj);
				Obj = null;
			}
        }

    }
}
