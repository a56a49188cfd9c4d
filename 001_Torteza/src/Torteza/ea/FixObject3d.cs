/*
 * Places fixed 3D scene objects. FixObject3dInfo builds the bundle path from modelId, reuses a
 * bundle ResourceManager already holds or starts a cache-or-download load, and attaches itself as
 * Info. FixObject3d extends ModelObject so that, when isAutoCreate is set, an instance is made as
 * soon as data arrives, either in SetData or in OnLoadedAsset after an asynchronous load. Create
 * applies Info's parent, local transform, layer and shader to each instance.
 */
using System;
using System.Collections.Generic;
using Torteza;
using Torteza.Resource;
using Torteza.Resource.AssetLoader;
using UnityEngine;

namespace Torteza.ea
{
	public class FixObject3d : ModelObject
	{
		public FixObject3dInfo Info;

		public FixObject3d () {}
		public FixObject3d (IAssetLoader loader) : base(loader) {}

		protected override void init() {
			base.init();
		}

		public override void OnLoadedAsset(IAssetLoader lobj) {
			base.OnLoadedAsset(lobj);

			// Info is read here, so it must be assigned before the loader finishes.
			if (Info.isAutoCreate) {
				obj = Create();
			}
		}

		public override ModelObject SetData(UnityEngine.Object assetBundle) {
			base.SetData(assetBundle);
			// Info must be set before this call; FixObject3dInfo.Load assigns it before calling
			// SetData.
			if (Info.isAutoCreate) {
				obj = Create();
			}
			return this;
		}
		public override ModelObject SetData(GameObject mapObj) {
			base.SetData (mapObj);
			return this;
		}
		/// <summary>
		/// インスタンスを作成する.
		/// </summary>
		/// <returns></returns>
		public override GameObject Create() {

			var go = base.Create();

			if (Info != null && go != null) {

				go.transform.parent        = Info.parent;
				go.transform.localPosition = Info.localPosition;
				// localRotation holds Euler angles in degrees, converted here to a Quaternion.
				go.transform.localRotation = Quaternion.Euler(Info.localRotation);
				go.transform.localScale    = Info.localScale;

				int layerNo = LayerMask.NameToLayer(Info.layerName);
				SetLayer(layerNo);

				// 2014/01/23現在使われている種類のシェーダを直接指定.
				var renderer_list = go.GetComponentsInChildren<Renderer>();
				// Only materials that have a main texture take the shader from Info, and the
				// texture read beforehand is written back after the swap.
				foreach(var v in renderer_list) {
					foreach(var mat in v.materials) {
						var t = mat.mainTexture;

						if (t != null) {
							mat.shader = Info.GetShader();
							mat.mainTexture = t;
						}
					}
				}
			}

			return go;
		}

		public override void Clear() {
			base.Clear();
		}
	}

	public class FixObject3dInfo
	{
		public enum ShaderType {
			/// <summary>
			/// 2013-11-01現在
			/// マップに使っている一般的なタイプ.
			/// 専用の影を描画するデータがマテリアルプロパティに埋め込まれている.
			/// </summary>
            MapNormal,
		}
		public int modelId { get; set;}
		public ShaderType shaderType;

		/// <summary>
		/// 生成されたインスタンスをかぶせる親.
		/// </summary>
		public UnityEngine.Transform parent;

		/// <summary>
		/// AutoCreateをONにした場合、すぐにインスタンスが生成されます。
		/// </summary>
		public bool isAutoCreate;

		/// <summary>
		/// アセットバンドルファイルサイズと、永続保存可能かのチェックが入る事も.
		/// </summary>
		/// <returns>The load.</returns>
		public FixObject3d Load() {
			var folder = string.Empty;

			// modelId 12 gives object/obj_0012; the format pads to four digits.
			folder = "object/obj_" + modelId.ToString("0000");

			var bundle = ResourceManager.FindAssetBundle(folder);
			if (bundle) {
				var mapObj = new FixObject3d();
				mapObj.Info = this;
				mapObj.SetData(bundle);
				ResourceManager.UseAssetBundle(folder, bundle);
				return mapObj;
			} else {
				var mapObj = new FixObject3d(ResourceManager.LoadAssetCacheOrDownload(folder));
				mapObj.Info = this;
				return mapObj;
			}
		}

		/// <summary>
		/// いくつかのタイプ別に、事前に登録したシェーダ設定を場合に応じて取得.
		/// </summary>
		/// <returns>Shader</returns>
		public Shader GetShader() {
			// Throws KeyNotFoundException for a ShaderType missing from shaderNameTable, which
			// holds only MapNormal.
			var name = shaderNameTable[shaderType];
			return Shader.Find(name);
		}
		
		private static Dictionary<ShaderType, string> shaderNameTable = new Dictionary<ShaderType, string> {
            { ShaderType.MapNormal, "MapNormal" },
		};
		public string				layerName = "Default";
		public Vector3				localPosition = Vector3.zero;
		public Vector3				localRotation = Vector3.zero;
		public Vector3				localScale = Vector3.one;
	}
}
