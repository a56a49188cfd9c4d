/*
 * Specializes ModelObject for maps. Create instantiates the map, creates an extra global object
 * from the same bundle, then scans the instance's transforms for NULL_I_ marker names that set the
 * sky camera clear mode, the sky and cloud choice and FarClip. Names containing _fogoff get new
 * fog values on their materials, _uvscr names get UvScroll components, and particle emitters are
 * prewarmed. Clear resets the SkyCamera clear flags and destroys the global object before the base
 * release.
 */
using System;
using Torteza;
using Torteza.Resource;
using Torteza.Resource.AssetLoader;
using UnityEngine;

namespace Torteza.ea {
	public class MapObject : ModelObject {

		/// <summary>
		/// Read from a CAM_ marker in SettingInit; init sets it to 6000 first.
		/// </summary>
		public int FarClip { get; private set; }
		public SkyManager.Types SkyType { get; private set; }
		public CameraClearFlags clearFlags { get; private set; }
		private GameObject globalObject;
		public int CloudNo { get; private set;}

		public enum MapTypes {
			/// <summary>
			/// クエスト用.
			/// </summary>
			TYPE_QUEST = 0,
			/// <summary>
			/// 戦闘ボス用.
			/// </summary>
			TYPE_BOSS = 1,
			/// <summary>
			/// ホーム.
			/// </summary>
			TYPE_HOME = 2,
		}

		public MapObject () {}

		public MapObject (IAssetLoader loader) : base(loader) {}


		protected override void init() {
			base.init();

			this.FarClip = 6000;
		}
		public override GameObject Create() {
			var go = base.Create();
            createGlobalObject();
			// base.Create returns the stored instance on the first call and a clone afterwards;
			// either way the result goes through SettingInit, which returns null for a null
			// instance.
			return SettingInit(go);
		}
        public override ModelObject SetData(GameObject mapObj) {
            base.SetData(mapObj);
            prewarmParticleEmitter(obj);
            return this;
        }

		private GameObject SettingInit(GameObject mapObject) {
			if (mapObject == null) {
				return null;
			}
			// マップにあるオブジェクトを検索し、再生成したタイミングで
			// 事前に決まっているパラメータを解析して、各オブジェクトの
			// 設定を行う
			Transform[] componentInParent = mapObject.GetComponentsInChildren<Transform>();
			foreach(Transform transform in componentInParent)
			{
				if (transform.name.Contains("NULL_I_")) {
					// リストをつかってパラメーター解析.
					int i = transform.name.IndexOf("NULL_I_");
					// For NULL_I_SKY_B_3_2 this leaves SKY_B_3_2.
					string insStr = transform.name.Substring(i + "NULL_I_".Length);
					
					// オブジェクトに書かれたパラメータを取得してSetting.
					if (insStr.IndexOf("SKY_") == 0) {
						
						// 空は背景クリア色だったりする.
						var sky = GameObject.Find("SkyCamera").GetComponentInChildren<Camera>();
						string[] list = insStr.Split('_');
                        // Character index 4 is the letter after SKY_: B picks a skybox and S a
                        // solid colour.
                        if (insStr[4] == 'B') {
                            // １番目りす区切り文字は空、2番目は指定フラグ.
                            // 3番目は指定された時のパラメーター.
                            var cf = CameraClearFlags.Skybox;
							sky.clearFlags = cf;
							clearFlags = cf;
                            // With SKY_B_3_2, Split gives SKY, B, 3, 2, so skyNum is 3 and
                            // cloudNum is 2; numbers 0 to 9 cast straight to SkyManager.Types and
                            // any other number selects Custom.
                            int skyNum = int.Parse(list[2]);
                            int cloudNum = int.Parse(list[3]);

							// 空と雲が統合された事で、事前に決まった種類から選択する方向に. (動的に組み合わせるの難しそう)
							if (0 <= skyNum && skyNum < 10) {
								SkyType = (SkyManager.Types)skyNum;
							} else {
								SkyType = SkyManager.Types.Custom;
							}
							CloudNo = cloudNum;

                        } else if (insStr[4] == 'S') {
                            // カラーフラグの時は、数値などで指定された色情報がクリアカラーになる.

                            int colR = int.Parse(list[2]);
                            int colG = int.Parse(list[3]);
                            int colB = int.Parse(list[4]);
                            var cf = CameraClearFlags.SolidColor;
							sky.clearFlags = cf;
							clearFlags = cf;
                            // SKY_S_255_128_0 gives RGB 255, 128, 0, divided by 255 to roughly (1,
                            // 0.5, 0).
                            sky.backgroundColor = new Color((float)colR / 255.0f, (float)colG / 255.0f, (float)colB / 255.0f);
                        }
					} else if (insStr.Contains("AMB_")) {
					} else if (insStr.Contains("CAM_")) {
						// カメラ周り.
						// 今のパラメータだと座標X軸が０.０fの時に処理を実行する
						if (transform.localScale.x <= 0.000000000001f) {
							string[] list = insStr.Split('_');
                            // CAM_3000 splits into CAM and 3000, so FarClip becomes 3000.
                            FarClip = int.Parse(list[1]);
						}
					}
				}
                if (transform.name.Contains("_fogoff")) {
                    // Applies to any transform whose name contains _fogoff, whether or not it is a
                    // NULL_I_ marker.
                    foreach(var mat in transform.renderer.materials) {
                        mat.SetFloat("_FogNear", 0.0f);
                        mat.SetFloat("_FogFar", Single.MaxValue);
                    }
                }
			}

			// With no argument, UV scroll setup runs over obj, not over mapObject.
			addUVScrollComponent ();
            prewarmParticleEmitter(mapObject);

			return mapObject;
		}

        private void prewarmParticleEmitter(GameObject go) {
            var pes = go.GetComponentsInChildren<ParticleEmitter>();
            foreach(var pe in pes) {
                ParticleEmitterErrata.prewarm(pe);
            }
        }

		/// <summary>
		/// RebuildでGameObjectが再生成される為、Sky用のカメラのクリア設定はここで強制リセットする
		/// </summary>
		public override void Clear() {
			var sky = GameObject.Find("SkyCamera").GetComponentInChildren<Camera>();
			if (sky) {
				sky.clearFlags = CameraClearFlags.Depth;
			}
            // The global object is destroyed here because base.Clear only destroys obj.
            destroyGlobalObject();
            base.Clear();
		}

        private void createGlobalObject() {
            var am = assetBundle as AssetBundle;
            if (am) {
                // Cuts the last seven characters of the main asset name, so abc_prefab yields abc
                // and the entry abc_global_00 is loaded.
                var objName = am.mainAsset.name.Substring(0, am.mainAsset.name.Length - 7);
                var obj = am.Load(objName + "_global_00", typeof(GameObject));
                if (obj) {
                    globalObject = UnityEngine.Object.Instantiate(obj) as GameObject;
                    if (globalObject) {
                        addUVScrollComponent(globalObject);
                        prewarmParticleEmitter(globalObject);
                    }
                }
            }
        }

        private void destroyGlobalObject() {
            // The callback passed to NullObject._ destroys the object; globalObject is nulled
            // afterwards either way.
            NullObject._<GameObject>(globalObject, 
                             (GameObject o) => {
                UnityEngine.GameObject.Destroy(o);
            });
            globalObject = null;
        }
    }
}
