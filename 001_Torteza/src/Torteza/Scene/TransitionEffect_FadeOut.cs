using UnityEngine;

namespace Torteza.Scene 
{
    /// <summary>フェードアウト（画面暗くする）</summary>
    public class TransitionEffect_FadeOut : TransitionEffectColorFade
    {
        /// <summary>フェードアウト（画面暗くする）</summary>
        public TransitionEffect_FadeOut(float durationTime)
            : base(Color.clear, Color.black, durationTime)
        {
        }
    }
}
