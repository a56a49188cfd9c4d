/*
 * Wraps a monster model: Create or SetData sets obj, effect, shadowObj and TouchNull, and every
 * other method works on those fields. Create builds a new shadow, hides the effect renderers and
 * applies Info's colour and scale. SetData instead adopts an existing GameObject and its existing
 * shadow child. Play runs legacy Animation clips named after the Motions values and mirrors each
 * one on the effect model when that model has a clip of the same name. Clear destroys material
 * instances and drops all references before the base clear.
 */
using System;
using UnityEngine;

namespace Torteza.ea
{
    public class MonsterObject : ModelObject
    {
        /// <summary>
        /// Each value's name is used as the animation clip name, so renaming a value breaks clip
        /// lookup on both the model and the effect.
        /// </summary>
        public enum Motions
        {
            Idling,
            Attack1,
            Attack2,
            Damage1,
            Damage2,
            Death,
            Move
        }


        /// <summary>
        /// Child found by the name "em" plus four characters of the object's name plus
        /// "_bas_fbx(Clone)". It is null when the monster has no such child, and every use checks
        /// for that.
        /// </summary>
        private GameObject effect;

        /// <summary>
        /// Supplies colorId and scale to Create. setColor writes the applied colour back here, and
        /// Clear sets it to null, so Create must not run again until it is reassigned.
        /// </summary>
        public MonsterInfo Info { get; set; }
        public Transform TouchNull;	// モンスターのタッチ位置に設置されます


        public MonsterObject(){}
        public MonsterObject ( Resource.AssetLoader.IAssetLoader loader ) : base(loader) { }

        protected override void init ()
        {
            base.init();
        }

        /// <summary>
        ///	予め生成してあるインスタンスを取得する
        /// </summary>
        public override ModelObject SetData ( GameObject obj )
        {
            // The object is supplied directly rather than loaded, so no bundle is kept. Unlike
            // Create, this path neither hides the effect renderers nor applies Info.colorId.
            assetBundle = null;
            this.obj = obj;

            // エフェクト
            String objShortName = this.obj.name.Substring(1, 4);
            // Example: an object named "x0123abc" gives "0123", so the child searched for is
            // "em0123_bas_fbx(Clone)". Substring(1, 4) skips the first character.
            String objShortName2 = "em" + objShortName;

            Transform effectTf = this.obj.transform.FindChild(objShortName2 + "_bas_fbx(Clone)");
            this.effect = (effectTf != null) ? effectTf.gameObject : null;


            // 影の取得
            Transform shadowTf = this.obj.transform.FindChild("shadow");
            // Reuses a shadow child already under the object instead of instantiating one as
            // Create does.
            shadowObj = (shadowTf != null) ? shadowTf.gameObject : null;
            if( shadowObj )
            {
				shadowObj.transform.parent = this.obj.transform;
				shadowObj.name = "shadow";


                // The shadow follows TouchNull if it is already set on this instance, otherwise
                // the root transform.
                Transform _baseObj = ( TouchNull )?TouchNull:this.obj.transform;
                var shadow = shadowObj.GetComponent<simpleShadow>();
				shadow.targetTransform = _baseObj;
				// A target at exactly y = 0 falls back to a base height of 20. Any other height,
				// negative included, is used as is.
				shadow.baseHeight = (shadow.targetTransform.transform.position.y != 0)
					?	shadow.targetTransform.transform.position.y
						:20f;
				
				// Without a renderer on the target, the shadow gets a 20-unit size on every axis.
				if( _baseObj.renderer )
				{
					Bounds b = _baseObj.renderer.bounds;
					shadow.baseSize = b.size;
				}
				else
				{
					shadow.baseSize = Vector3.one*20f;
				}
			}

			return this;
        }

        public override GameObject Create ()
        {
            base.Create();

            // エフェクト
            AssetBundle assetBundle = this.assetBundle as AssetBundle;
            // Effect hiding and recolouring only run when this instance holds an AssetBundle.
            if( assetBundle != null )
            {
	            String objShortName = this.obj.name.Substring(1, 4);
	            String objShortName2 = "em" + objShortName;

				Transform t = obj.transform.FindChild(objShortName2 + "_bas_fbx(Clone)");
				if( t != null )
				{
					this.effect = t.gameObject;
					
					// 通常は非表示にしておきます
					Renderer[] renderers = this.effect.GetComponentsInChildren<Renderer>(false);
					// Passing false excludes inactive children, so only active effect renderers
					// are hidden here. Play's VisibleEffect(true) turns them back on.
					foreach( Renderer rend in renderers )
					{
						rend.enabled = false;
					}
				}

				// A colorId of 0 skips recolouring and keeps the prefab's textures.
				if( Info.colorId != 0 )
				{
					setColor ( Info.colorId );
				}
			}

            if (obj)
            {
				// The name match ignores case. If several transforms match, the last one in
				// hierarchy order wins.
				Transform[] _objList = obj.GetComponentsInChildren<Transform>();
				foreach( Transform tf in _objList)
				{
					if( tf.gameObject.name.ToLower().Contains("null_c_touch") )
					{
						this.TouchNull = tf.transform;
					}
				}
				
				
				// 影の生成
				GameObject prefab = Resources.Load("prefabs/shadow/simpleShadow") as GameObject;
				// A new shadow is instantiated on each Create and parented to the model, so it
				// moves with it.
				shadowObj = GameObject.Instantiate( prefab ) as GameObject;
				if( shadowObj )
				{
					shadowObj.transform.parent = obj.transform;
					shadowObj.name = "shadow";

					Transform _baseObj = ( TouchNull )?TouchNull:obj.transform;
					var shadow = shadowObj.GetComponent<simpleShadow>();
					shadow.targetTransform = _baseObj;
					shadow.baseHeight = (shadow.targetTransform.transform.position.y != 0)
						?	shadow.targetTransform.transform.position.y
						:20f;
					
					if( _baseObj.renderer )
					{
						Bounds b = _baseObj.renderer.bounds;
						shadow.baseSize = b.size;
					}
					else
					{
						shadow.baseSize = Vector3.one*20f;
					}
				}

	            // A zero or negative scale leaves the model's scale untouched.
	            if (Info.scale > 0)
	            {
					transform.localScale = new Vector3(Info.scale, Info.scale, Info.scale);
				}
			}
			return obj;
        }


        /// <summary>
        /// モンスター各部に設定されたカラー情報（非戦闘用）に対応するため、
        /// muscleTexturec00 や faceTexturec00 のようなTextureが存在する場合には
        /// 他の指定カラーテクスチャを探して対象Meterialの Texture に設定する
        /// </summary>
        public void setColor ( int colId )
        {
            AssetBundle assetBundle = this.assetBundle as AssetBundle;
            // Passing true includes inactive renderers, so hidden parts are recoloured too. Names
            // starting with null_c_ are skipped.
            Renderer[] renderers = this.obj.GetComponentsInChildren<Renderer>(true);
            foreach ( Renderer rend in renderers )
            {
                if ( rend == null ) continue;
                if ( rend.materials == null ) continue;
    
                if( rend.name.ToLower().StartsWith("null_c_") )
                { continue; }

                for ( int i = 0; i < rend.materials.Length; i++ ) 
                {
                    // Only materials whose name ends in "_00 (Instance)" are recoloured. All
                    // others keep their texture.
                    Material mat = rend.materials[i];
                    if ( mat.name.EndsWith("_00 (Instance)") )
                    { // muscleTexturec00 などの場合
                        // Example: the material "m01_muscle_00 (Instance)" has 24 characters, so
                        // Substring(4, 7) gives "muscle_", and colId 3 loads the texture
                        // "muscle_03".
                        Texture2D newTex = (Texture2D)assetBundle.Load(
                            mat.name.Substring( 4, mat.name.Length - 17 ) + colId.ToString("00"), typeof(Texture2D));
    
                        if ( newTex )
                        {
                            rend.materials[i].mainTexture = newTex;
                            // colorId is recorded only when a texture was found, so an absent
                            // colour leaves Info unchanged.
                            Info.colorId = colId;
                        }
                    }
                }
            }
        }


		// motion   : 変更先のモーション
		// fadeTime : モーションを切り替える秒数
		// isQueueing : モーションが終了したらidleに戻すか
        public void Play ( Motions motion, float fadeTime, bool isQueueing = false, float speed = 1.0f )
        {
			// Does nothing without an Animation component or without a clip named after the
			// motion.
			if (obj == null || obj.animation == null)
            { return; }
            if ( obj.animation[motion.ToString()] != null )
            {
				// Speed is set on every call, so a later Play at 1.0 resets a slowed clip.
				SetAnimationSpeed(motion, speed);
				
                // Queued plays start after the current clip ends. A fadeTime of 0 means a hard
                // switch; any other value crossfades over that many seconds.
                if ( isQueueing )
                {
                    if ( fadeTime == 0 )
                    {
                        obj.animation.PlayQueued ( motion.ToString() );
                        // The effect follows only when it has a clip of the same name, and its
                        // renderers are shown before it plays.
                        if ( effect != null && effect.animation[motion.ToString()] != null )
                        {
							VisibleEffect(true);
                            effect.animation.PlayQueued( motion.ToString() );
                        }
                    }
                    else
                    {
                        obj.animation.CrossFadeQueued ( motion.ToString(), fadeTime );
                        if ( effect != null && effect.animation[motion.ToString()] != null )
                        {
							VisibleEffect(true);
                            effect.animation.CrossFadeQueued( motion.ToString() );
                        }
                    }
                }
                else
                {
                    if ( fadeTime == 0 )
                    {
                        obj.animation.Play ( motion.ToString() );
                        if ( effect != null && effect.animation[motion.ToString()] != null )
                        {
							VisibleEffect(true);
                            effect.animation.Play( motion.ToString() );
						}
                    }
                    else
                    {
                        obj.animation.CrossFade ( motion.ToString(), fadeTime );
                        if ( effect != null && effect.animation[motion.ToString()] != null )
                        {
							VisibleEffect(true);
                            effect.animation.Play( motion.ToString() );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts the attack at once and queues a 0.5 s crossfade back to Idling for when the
        /// attack ends.
        /// </summary>
        public void PlayAttack1 ( float fadeTime = 0f, float speed = 1.0f )
        {
            Play ( Motions.Attack1, fadeTime, false, speed );
            Play ( Motions.Idling, 0.5f, true, speed );
        }

        /// <summary>
        /// Same as PlayAttack1, except the return to Idling can be turned off.
        /// </summary>
        public void PlayAttack2 ( float fadeTime = 0f, bool idling = true, float speed = 1.0f )
        {
            Play ( Motions.Attack2, fadeTime, false, speed );
            if (idling) {
                Play ( Motions.Idling, 0.5f, true, speed );
            }
        }

        public void PlayDeath ( float fadeTime = 0f, float speed = 1.0f )
        {
            Play ( Motions.Death, fadeTime, false, speed );
        }

        public void PlayIdling ( float fadeTime = 0f )
        {
            Play ( Motions.Idling, fadeTime, false, 1.0f );
        }

        /// <summary>
        /// The damage clip always starts without a fade. When death is true, Death is queued
        /// instead of Idling; both use a 0.5 s crossfade.
        /// </summary>
        public void PlayDamage1 ( bool death, float speed = 1.0f )
        {
            this.Play ( Motions.Damage1 , 0f, false, speed );
            if ( death )
            {
                this.Play ( Motions.Death, 0.5f, true, speed );
            }
            else
            {
                this.Play ( Motions.Idling, 0.5f, true, speed );
            }
        }
        
        public void PlayDamage2 ( bool death, float speed = 1.0f )
        {
            this.Play ( Motions.Damage2, 0f, false, speed );
            if ( death )
            {
                this.Play ( Motions.Death, 0.5f, true, speed );
            }
            else
            {
                this.Play ( Motions.Idling, 0.5f, true, speed );
            }
        }

        public void PlayMove ( float fadeTime = 0f, float speed = 1.0f )
        {
        	Play ( Motions.Move, fadeTime, false, speed );
        }

        // カメラはこっちを向くように
        public Vector3 CameraLookAt
        {
            get
            {
                Vector3 vec = this.transform.position;
                if (this.TouchNull != null )
                {
                    vec = this.TouchNull.position;
                    // Example: a touch point at y = 71 gives 55 + sqrt(16) * 2 = 63, so tall
                    // monsters raise the camera target less than linearly. Heights up to 55 are
                    // left unchanged.
                    if( 55.0f < vec.y )
                    {
                        // k=2.0の平方根曲線
                        vec.y = 55.0f + Mathf.Sqrt( vec.y - 55.0f )*2.0f;
                    }
                }
                else
                {   // TouchNullが無い場合は仕方ないので高さを40プラスする
                    vec.y += 40;
                }
                
                return vec;
            }
        }

        //! 表示・非表示
		public override ModelObject SetVisible ( bool isVisible )
		{
            // 本体
            if (obj != null)
            {
                // Only active renderers are switched. Names containing null_c_ are left untouched.
                Renderer[] rend = obj.gameObject.GetComponentsInChildren<Renderer>(false);
                foreach (Renderer r in rend)
                {
                    String rName = r.gameObject.name.ToLower();
                    if( rName.Contains("null_c_") )
                    {
                        continue;
                    }
                    r.enabled = isVisible;
                }
            }
            
            // The effect is hidden for both true and false; only Play shows it again.
            VisibleEffect(false);

            return this;
        }
		//!影表示・非表示
		public void SetVisibleShadow( bool b ){

			// Unlike SetEnabledShadow, this requires shadowObj to be set.
			shadowObj.SetActive( b );

		}


        // 影位置微調整で呼び出される

		//!影のY位置微調整
		public void SetShadowOffsetY( float y ){
			if( shadowObj != null )
			{
			simpleShadow shadow = shadowObj.GetComponent<simpleShadow>();
				shadow.offsetPositionY = y;
			}
		}
		
		//!影のサイズ設定
		public void SetShadowBaseSize( float size ){
			if( shadowObj != null )
			{
				simpleShadow shadow = shadowObj.GetComponent<simpleShadow>();
				shadow.baseSize = new Vector3(size,size,size);
			}
		}

        public float GetModelWidth()
        {
            float wModelWidth = 0.0f;
            // Uses the world-space axis-aligned bounds of the first skinned mesh, so scale and
            // rotation affect the result. Returns 0 when there is no skinned mesh.
            SkinnedMeshRenderer[] rend = obj.GetComponentsInChildren<SkinnedMeshRenderer>();
            if (rend != null && rend.Length > 0)
            {
            	wModelWidth = rend[0].bounds.size.x;
            }
            return wModelWidth;
        }
        public float GetModelHeight()
        {
            float wModelHeight = 0.0f;
            SkinnedMeshRenderer[] rend = obj.GetComponentsInChildren<SkinnedMeshRenderer>();
            if (rend != null && rend.Length > 0)
            {
            	wModelHeight = rend[0].bounds.size.y;
            }
            return wModelHeight;
        }
        public Vector3 GetModelSize()
        {
            Vector3 wModelSize = Vector3.zero;
            SkinnedMeshRenderer[] rend = obj.GetComponentsInChildren<SkinnedMeshRenderer>();
            if (rend != null && rend.Length > 0)
            {
            	wModelSize = rend[0].bounds.size;
            }
            return wModelSize;
        }
        
        // エフェクト表示・非表示
		private ModelObject VisibleEffect( bool isVisible )
		{
            if (effect != null)
            {
			    Renderer[] rend = effect.GetComponentsInChildren<Renderer>(false);
			    foreach (Renderer r in rend)
			    {
				    r.enabled = isVisible;
			    }
            }
			return this;
		}

	    //! 破棄
	    public override void Clear()
	    {
		    // manetialの削除
			if( obj )
			{
			    // Reading r.materials gives each renderer its own material instances, which are
			    // destroyed here. Only active renderers are covered.
			    Renderer[] rend = obj.GetComponentsInChildren<Renderer>(false);
				foreach (Renderer r in rend)
				{
					foreach (Material material in r.materials)
					{
						UnityEngine.Object.DestroyImmediate(material);
					}
				}
			}

		    // 影
		    shadowObj = null;

		    // アイテムを渡す時の基準位置
		    TouchNull = null;

		    // エフェクト
		    effect = null;
			
			Info = null;

            base.Clear();
	    }
	    


        public bool IsPlaying ( Motions motion )
        {
			if (obj == null || obj.animation == null)
			    { return false; }

            return obj.animation.IsPlaying( motion.ToString() );
        }

        public bool IsPlayingIdling()
        {
            return IsPlaying(Motions.Idling);
        }

        public void SetAnimationSpeed( Motions motion, float s )
        {
            // There are no null checks, so obj, its Animation and a clip for the motion must all
            // exist. Play checks these before it calls this method.
            obj.animation[motion.ToString()].speed = s;
        }

        public void SetAnimationSpeedAll( float speed )
        {
        	if (obj != null && obj.animation != null)
        	{
	        	// Applies to every clip state, including clips that are not playing.
	        	foreach ( AnimationState anime in obj.animation )
	        	{
	        		anime.speed = speed;
	        	}
	        }
        }

		/// <summary>
		/// Null-safe counterpart of SetVisibleShadow.
		/// </summary>
		public void SetEnabledShadow(bool b)
		{
			if( shadowObj != null ) { shadowObj.SetActive(b); }
		}
    }
}
