using UnityEngine;

namespace Torteza.Scene 
{
    /// <summary>フェードイン（画面明るく）</summary>
    public class TransitionEffect_FadeIn : TransitionEffectColorFade
    {
        /// <summary>フェードイン（画面明るく）</summary>
        public TransitionEffect_FadeIn(float durationTime)
            : base(Color.black, Color.clear, durationTime)
        {
        }
    }
}
