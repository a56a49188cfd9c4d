/*
 * Full-screen color fade driven by SceneManager. OnInit marks it waiting, and OnStart builds a 1x1
 * texture in the start color and starts the clock. OnDraw advances the clock by Time.deltaTime and
 * paints the interpolated color over the screen. OnProcess marks it done once the clock reaches
 * the duration, and OnEnd makes it idle again. Subclasses only choose the start and target colors.
 */
using System;
using UnityEngine;

namespace Torteza.Scene 
{
    /// <summary>色をコントロールするエフェクトクラス</summary>
    public class TransitionEffectColorFade : TransitionEffectBase
    {
        private enum Status
        {
            /// <summary>エフェクト状態：none</summary>
            STATE_NONE = 0,	// エフェクトなし
			/// <summary>エフェクト状態：wait</summary>
			STATE_WAIT,	// エフェクト未実行
			/// <summary>エフェクト状態：update</summary>
			STATE_PROCESS,	// エフェクト実行中
			/// <summary>エフェクト状態：done</summary>
			STATE_DONE	// エフェクト実行完了
		};
		// ステートプロパティ
		private Status State { get; set; }
        // エフェクト開始色
        protected Color startColor;
        // エフェクト終了色
        protected Color targetColor;
        // エフェクト進行時間
        protected float targetTime;
        // その時の進行時間
        protected float currentTime;
        // フェード用テクスチャ
        protected Texture2D fadeTexture;
        // フェード用スタイル
        protected GUIStyle fadeGuiStyle;
        // 描画情報
        protected int fadeDrawDepth;
        // 描画順
        protected int fadeDepth;
    	/// <summary>コンストラクタ</summary>
    	public TransitionEffectColorFade(Color startColor, Color targetColor, float durationTime)
    		: base()
    	{
    		this.startColor = startColor;
            this.targetColor = targetColor;
            this.currentTime = 0.0f;
            this.targetTime = durationTime;
            // In Unity's immediate-mode GUI a lower GUI.depth draws on top, so -1000 puts the fade
            // above other OnGUI content.
            this.fadeDepth = -1000;
    		State = Status.STATE_NONE;
    	}
    	/// <summary>実行開始</summary>
    	internal override void OnInit()
    	{
    		State = Status.STATE_WAIT;
    	}
    	/// <summary>色を変更する。</summary>
    	internal override void OnStart()
    	{
            fadeTexture = new Texture2D(1, 1);
            fadeGuiStyle = new GUIStyle();
            fadeGuiStyle.normal.background = fadeTexture;

            SetColor(startColor);

            currentTime = 0.0f;

    		State = Status.STATE_PROCESS;
    	}
    	/// <summary>進行チェック</summary>
    	internal override void OnProcess()
    	{
    		if (State == Status.STATE_PROCESS)
    		{
    			// 時間が過ぎていたら進行をストップ（GUIから更新させる）
    			if( currentTime >= targetTime )
				{
    				State = Status.STATE_DONE;
				}
    		}
    	}
    	/// <summary>終了</summary>
    	internal override void OnEnd()
    	{
    		State = Status.STATE_NONE;
    	}
    	/// <summary>更新</summary>
    	internal override void OnDraw()
    	{
            // 前からObjects::OnGUIを呼んでgui.Label()してると上に来る
            currentTime = Math.Min(currentTime + Time.deltaTime, targetTime);

            // A zero duration skips drawing and avoids dividing by zero; OnProcess then finishes
            // at once, since 0 >= 0.
            if (targetTime > 0)
            {
                float rate = currentTime / targetTime;

                Color currentColor = (targetColor - startColor) * rate + startColor;

                SetColor(currentColor);

                // フェードするものが0アルファなら書かない
                if (currentColor.a > 0)
                {
                    GUI.depth = fadeDepth;
                    // The rectangle starts 10 pixels left of and above the screen and, with its
                    // size grown by 10, ends at the right and bottom edges.
                    GUI.Label(new Rect(-10f, -10f, Screen.width + 10, Screen.height + 10), fadeTexture, fadeGuiStyle);
                }
            }
    	}
    	internal override bool IsWaiting()
    	{
    		return (State == Status.STATE_WAIT);
    	}
    	internal override bool IsProcessing()
    	{
    		// Waiting and done both count as processing, so SceneManager keeps polling and drawing
    		// the effect until OnEnd.
    		return (State != Status.STATE_NONE);
    	}
    	internal override bool IsDone()
    	{
    		return (State == Status.STATE_DONE);
    	}
        private void SetColor(Color col)
        {
            fadeTexture.SetPixel(0, 0, col);
            fadeTexture.Apply();
        }
    }
}
