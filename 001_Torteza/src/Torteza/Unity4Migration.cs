using UnityEngine;

namespace Torteza {
    /// <summary>
    /// Use unity 5. why??
    /// https://forum.unity3d.com/threads/until-scene-loaded-continue-inside-coroutine.269639/ 
    /// </summary>
    public static class Unity4Migration {
        /// <summary>
        /// Sets the active.
        /// </summary>
        /// <param name="obj">Object.</param>
        /// <param name="value">If set to <c>true</c> value.</param>
        public static void SetActive(this GameObject obj, bool value) {
            // Sets the whole hierarchy active or inactive, unlike Unity's own SetActive, which
            // only sets this object.
            obj.SetActiveRecursively(value);
        }
    }
}
