/*
 * Holds one 3D model: an asset bundle or a ready GameObject as its source, the instance in obj,
 * and visibility, colour and shader state for that instance. Data arrives three ways: SetData with
 * a bundle, SetData with a GameObject, or a loader whose LoadCheck, registered through
 * Main.RegistProceses, stores the asset once IsDone and calls the OnLoadedAsset hook. Create
 * instantiates from the bundle's main asset, and most material helpers briefly activate obj, walk
 * every child Renderer and skip materials rejected by IsEnabledMaterial. Clear destroys the
 * instance and hands the bundle back to ResourceManager.
 */
using System;
using System.Collections;
using Torteza;
using Torteza.Resource;
using Torteza.Resource.AssetLoader;
using System.Collections.Generic;
using UnityEngine;

namespace Torteza.ea {
	public class ModelObject {
		protected IAssetLoader loadObj;
		protected UnityEngine.Object assetBundle;
		protected GameObject shadowObj;
		protected Color currentColor = Color.white;
		protected bool isVisibleObj = true;

		/// <summary>
		/// Materials whose name contains any entry are left alone by the alpha, colour and shader
		/// helpers; AddDisableMaterialName appends to it without duplicates.
		/// </summary>
		protected List<string> disalbeMaterialNameList = new List<string>(){"shadow"};
		/// <summary>
		/// The same filter for shader names, so a material whose shader name contains Effect is
		/// skipped.
		/// </summary>
		protected List<string> disalbeShaderNameList = new List<string>(){"Effect"};

		/// <summary>
		/// init is virtual and runs from both constructors, so subclass overrides such as
		/// MapObject's run before a loader starts.
		/// </summary>
		public ModelObject() {
			init();
		}
		public ModelObject(IAssetLoader loader) {
			init();
			LoadStart(loader);
		}

		public GameObject obj { get; protected set; }

		public virtual Transform transform {
			get {
                return NullObject._(obj,
                                    (o) => {
                    return o.transform;
                });
			}
		}

		public virtual void SetGameObject(UnityEngine.GameObject _obj) {
			this.obj = _obj;
			// Marks loading done without touching assetBundle, so a bundle set earlier remains for
			// Clear.
			IsLoadDone = true;
		}

		public void SetPosition(Vector3 pos) {
			if(obj != null) {
				obj.transform.localPosition = pos;
			}
		}

		public void SetScale(Vector3 scale) {
			if(obj != null) {
				obj.transform.localScale = scale;
			}
		}

		public void SetRotation(Quaternion rot) {
			if(obj != null) {
				obj.transform.localRotation = rot;
			}
		}

		/// <summary>
		/// 透過処理を行わないマテリアル名を登録.
		/// </summary>
		protected void AddDisableMaterialName(string name) {
			if (!disalbeMaterialNameList.Contains(name)) {
				disalbeMaterialNameList.Add(name);
			}
		}

		/// <summary>
		/// ロードが完了したのか、ファイルのダウンロードの状態.
		/// </summary>
		public virtual bool IsLoadDone { get; protected set; }

		/// <summary>
		/// HTTPで取得する場合は、ダウンロードに失敗する事がある.
		/// </summary>
		public virtual string Error { get; protected set; }

		/// <summary>
		/// 自身のイニシャライザ.
		/// </summary>
		protected virtual void init()
		{
			IsLoadDone = false;
			loadObj = null;
			obj = null;
			assetBundle = null;
		}

		protected virtual void LoadStart(IAssetLoader loader)
		{
			IsLoadDone = false;
			loadObj = loader;
			Main.RegistProceses(LoadCheck);
		}

		/// <summary>
		/// アセットの取得イベント.
		/// </summary>
		public virtual void OnLoadedAsset(IAssetLoader lobj) {
		}
		/// <summary>
		/// Returns false while the loader is busy; once IsDone it returns true, whether or not an
		/// asset arrived.
		/// </summary>
		protected virtual bool LoadCheck() {
			// No loader means nothing to wait for, so loading counts as done at once.
			if (loadObj == null) {
				IsLoadDone = true;
				return true;
			}
			if (loadObj.IsDone) {
				IsLoadDone = true;

				// Error is set only for an HTTP loader that produced no asset and a status other
				// than OK; other failures leave Error unset and assetBundle null.
				if (loadObj.GetAsset == null) {
					var http = loadObj as HttpAssetLoader;
					if (http != null && http.HttpObj.Status != Net.HttpStatus.OK) {
						Error = http.HttpObj.Status.ToString();
					}
				}
				if (loadObj != null) {
					assetBundle = (loadObj.GetAsset) as UnityEngine.Object;
					// Only a real AssetBundle is registered with ResourceManager; any other asset
					// is kept but not counted.
					if (assetBundle is UnityEngine.AssetBundle) {
						ResourceManager.UseAssetBundle(loadObj.Name, (UnityEngine.AssetBundle)assetBundle);
					}
				}

				// Subclasses react here, after assetBundle is stored, so the hook may call Create.
				OnLoadedAsset(loadObj);

				ResourceManager.RemoveActiveAssetLoader(loadObj);
				loadObj = null;
				return true;
			}
			return false;
		}

		/// <summary>
		/// The first call with a bundle instantiates mainAsset and stores it in obj; once obj is
		/// set, each call returns a fresh clone and obj is kept.
		/// </summary>
		public virtual GameObject Create()
		{
			if (obj != null) {
				return UnityEngine.Object.Instantiate(obj) as GameObject;
			}
			
			if (assetBundle == null) {
				return null;
			}
			var bundle = assetBundle as AssetBundle;
			if (bundle == null) {
				return null;
			}
			obj = (GameObject)UnityEngine.Object.Instantiate(bundle.mainAsset);
			
			return obj;
		}

		/// <summary>
		/// ManegeDataクラスのLoadStartでアセット情報を保持し、ここでGameObjectの生成を行い返していた
		/// 掃除ができていないので、リソース開放を行う.
		/// </summary>
		public virtual ModelObject SetData(UnityEngine.Object assetBundle) {
			// obj is reset so the next Create instantiates from this bundle instead of cloning an
			// older instance.
			this.assetBundle = assetBundle;
			this.obj = null;
			IsLoadDone = true;
			return this;
		}
		
		public virtual ModelObject SetData(GameObject obj) {
			// Clears assetBundle and leaves IsLoadDone as it was; Create will then clone obj.
			this.assetBundle = null;
			this.obj = obj;
			return this;
		}
		
		public virtual void Clear() {
			if (obj != null) {
				UnityEngine.Object.Destroy(obj);
				obj = null;
			}
			if (assetBundle != null) {
				// Releases the bundle through ResourceManager with an empty path, then resets the
				// load state.
				ResourceManager.UnuseAssetBundleWithUnload(assetBundle as UnityEngine.AssetBundle, string.Empty);
				assetBundle = null;
			}
			IsLoadDone = false;
			loadObj = null;
		}
		
		public virtual ModelObject SetVisible(bool isVisible)
		{
			if(obj != null)
			{
				bool isActive = obj.activeSelf;
				// obj is activated for the renderer search and set back to its previous activeSelf
				// at the end.
				if(!isActive)
				{
					obj.SetActive(true);
				}
				
				Renderer[] renderer = obj.gameObject.GetComponentsInChildren<Renderer>(false);
				foreach(Renderer r in renderer)
				{
					// Names are lower-cased first, so NULL_C_ and null_c_ both match.
					if (r.gameObject.name.ToLower().Contains("null_c_")) {
						// 非表示とした場合でも、表示する場所があるので
						// アウトラインモデルのレンダラーは表示のON/OFFを無視させる.
						continue;
					}
					r.enabled = isVisible;
				}
				
				obj.SetActive(isActive);
			}
			// Stored even when obj is null, so IsVisible reports the last request.
			isVisibleObj = isVisible;

			return this;
		}
		
		public bool IsVisible() { return isVisibleObj; }
		
		public void addUVScrollComponent(GameObject go = null)
		{
			// obj must be non-null here, because its active state is read and restored even when
			// go is passed.
			var isActive = obj.activeSelf;
			if(!isActive)
			{
				obj.SetActive(true);
			}
			
			Transform[] componentInParent = (go ?? obj).GetComponentsInChildren<Transform>();
			foreach(Transform transform in componentInParent)
			{
				if (transform.name.Contains("_uvscr")) {
					// For rock_uvscr_50_-20 the split gives uvscr, 50, -20, so the rate becomes
					// (0.05, -0.02).
					var list = transform.name.Substring(transform.name.IndexOf("_uvscr") + 1).Split('_');
					UvScroll uvS = transform.gameObject.GetComponent<UvScroll>();
					if (uvS == null) {
						uvS = transform.gameObject.AddComponent<UvScroll>();
					}
					uvS.uvAnimationRate = new Vector2(float.Parse(list[1])/1000.0f, float.Parse(list[2])/1000.0f);
				}
			}
			
			obj.SetActive(isActive);
		}

		public virtual void SetLayer(int layer){
			if(obj != null) {
				ChangeLayer(obj,layer);
			}
		}
	
		/// <summary>
		/// Recurses through every descendant, giving the whole hierarchy the same layer.
		/// </summary>
		public static void ChangeLayer(GameObject obj, int layer){
			obj.layer = layer;
	
			foreach(Transform child in obj.transform){
				GameObject childGameObject = child.gameObject;
				ChangeLayer(childGameObject, layer);
			}
		}
	

		public static void safeClear<T> (ref T t) where T: ModelObject {
			NullObject._(t,
						 (o) => {
							o.Clear();
							});
			// t is a ref, so the caller's own variable is set to null.
			t = null;
		}

		public virtual void ChangeShaderNormal()
		{
			bool isActive = obj.activeSelf;
			if(!isActive)
			{
				obj.SetActive(true);
			}
			
			Renderer[] renders = obj.GetComponentsInChildren<Renderer>(true);
			foreach(Renderer render in renders)
			{
				if(render != null && render.materials != null)
				{
					for(int i=0; i<render.materials.Length; i++)
					{
						if(IsEnabledMaterial(render.materials[i]))
						{
							var myTexture = render.materials[i].mainTexture;
							if (myTexture != null) {
								// Each qualifying material gets the shader from Resources.Load and
								// keeps its own main texture; materials without a texture are
								// untouched.
								Shader shader = Resources.Load("Shader/EMO_Character", typeof(Shader)) as Shader;
								render.materials[i].shader = shader;
								render.materials[i].mainTexture = myTexture;
								render.materials[i].color = currentColor; // ShaderのCreateMaterialでColor値をデフォルトにしていたのでここで色も変更する
							}
						}
					}
				}
			}
			// The shadow's alpha override is switched off, so it stops following SetMaterialAlpha
			// or SetMaterialColor.
			if (shadowObj != null) {
				var s = shadowObj.GetComponent<simpleShadow>();
				s.SetEnabledOverrideAlpha(false);
			}
			obj.SetActive(isActive);
		}

		/// <summary>
		/// Unlike ChangeShaderNormal, this keeps each material's colour and leaves the shadow
		/// override as it is.
		/// </summary>
		public virtual void ChangeShaderAlpha()
		{
			bool isActive = obj.activeSelf;
			if(!isActive)
			{
				obj.SetActive(true);
			}
			
			Renderer[] renders = obj.GetComponentsInChildren<Renderer>(true);
			foreach(Renderer render in renders)
			{
				if(render != null && render.materials != null)
				{
					for(int i=0; i<render.materials.Length; i++)
					{
						if(IsEnabledMaterial(render.materials[i]))
						{
							var myTexture = render.materials[i].mainTexture;
							if (myTexture != null) {
								// ユーザーのシェーダを変更し、メインテクスチャも割り当て.
								// UnityのAlphaだと体・顔・輪郭線の前面後面でソーティングがいまいち効かない..
								Shader shader = Resources.Load("Shader/EMO_CharacterAlpha", typeof(Shader)) as Shader;
								render.materials[i].shader = shader;
								render.materials[i].mainTexture = myTexture;
							}
						}
					}
				}
			}

			obj.SetActive(isActive);
		}
		
		/// <summary>
		/// このオブジェクトにマテりあある名前があるか.
		/// </summary>
		/// <returns><c>true</c>, if material by name was hased, <c>false</c> otherwise.</returns>
		/// <param name="matName">Mat name.</param>
		public bool HasMaterialByName(string matName)
		{
			if(obj == null)
			{
				return false;
			}
			
			bool isActive = obj.activeSelf;
			if(!isActive)
			{
				obj.SetActive(true);
			}
			
			Renderer[] renders = obj.GetComponentsInChildren<Renderer>(true);
			foreach(Renderer render in renders)
			{
				if(render != null && render.materials != null)
				{
					for(int i=0; i<render.materials.Length; i++)
					{
						// Matches by substring and ignores the disabled-name filters; obj's active
						// state is restored before the early return.
						if(render.materials[i].name.IndexOf(matName) != -1)
						{
							obj.SetActive(isActive);
							
							return true;
						}
					}
				}
			}
			obj.SetActive(isActive);

			return false;
		}
		
		public virtual void SetMaterialAlpha(float alpha)
		{
			bool isActive = obj.activeSelf;
			if(!isActive)
			{
				obj.SetActive(true);
			}
			
			Renderer[] renders = obj.GetComponentsInChildren<Renderer>(true);
			foreach(Renderer render in renders)
			{
				if(render != null && render.materials != null)
				{
					for(int i=0; i<render.materials.Length; i++)
					{
						if(IsEnabledMaterial(render.materials[i]))
						{
							// Only the alpha channel changes and RGB is kept; the shadow gets the
							// same alpha as an override.
							Color temp = render.materials[i].color;
							temp.a = alpha;
							render.materials[i].color = temp;
						}
					}
				}
			}
			if (shadowObj != null) {
				var s = shadowObj.GetComponent<simpleShadow>();
				s.SetEnabledOverrideAlpha(true);
				s.SetOverrideAlpha(alpha);
			}
			
			obj.SetActive(isActive);
		}
		
		public virtual void SetMaterialColor(Color color)
		{
			bool isActive = obj.activeSelf;
			if(!isActive)
			{
				obj.SetActive(true);
			}
			
			Renderer[] renders = obj.GetComponentsInChildren<Renderer>(true);
			foreach(Renderer render in renders)
			{
				if(render != null && render.materials != null)
				{
					for(int i=0; i<render.materials.Length; i++)
					{
						
						if(IsEnabledMaterial(render.materials[i]))
						{
							render.materials[i].color = color;
						}
						
					}
				}
			}
			if (shadowObj != null) {
				var s = shadowObj.GetComponent<simpleShadow>();
				s.SetEnabledOverrideAlpha(true);
				s.SetOverrideAlpha(color.a);
			}
			// Remembered so ChangeShaderNormal can reapply it after replacing shaders.
			currentColor = color;
			obj.SetActive(isActive);
		}
		
		public virtual void SetMaterialColorInName(string name, Color color)
		{
			if(obj == null)
			{
				return;
			}
			
			bool isActive = obj.activeSelf;
			if(!isActive)
			{
				obj.SetActive(true);
			}
			
			Renderer[] renders = obj.GetComponentsInChildren<Renderer>(true);
			foreach(Renderer render in renders)
			{
				if(render != null && render.materials != null)
				{
					for(int i=0; i<render.materials.Length; i++)
					{
						// Substring match on the material name, bypassing IsEnabledMaterial, so
						// shadow or Effect materials can be tinted here.
						if(render.materials[i].name.IndexOf(name) != -1)
						{
							render.materials[i].color = color;
						}
						
					}
				}
			}
			if (shadowObj != null) {
				var s = shadowObj.GetComponent<simpleShadow>();
				s.SetEnabledOverrideAlpha(true);
				s.SetOverrideAlpha(color.a);
			}
			currentColor = color;
			obj.SetActive(isActive);
		}
		
		public Color[] GetMaterialColors()
		{
			ArrayList colors = new ArrayList();
			
			bool isActive = obj.activeSelf;
			if(!isActive)
			{
				obj.SetActive(true);
			}
			
			Renderer[] renders = obj.GetComponentsInChildren<Renderer>(true);
			foreach(Renderer render in renders)
			{
				if(render != null && render.materials != null)
				{
					for(int i=0; i<render.materials.Length; i++)
					{
						if(IsEnabledMaterial(render.materials[i]))
						{
							colors.Add(render.materials[i].color);
						}
					}
				}
			}
			
			obj.SetActive(isActive);

			// Returns null rather than an empty array when no material passes the filter.
			return colors.Count>0 ? (Color[])colors.ToArray(typeof(Color)) : null;
		}
		
		public void StopMotion()
		{
			// obj must be non-null and carry an Animation component.
			obj.animation.Stop();
		}
		
		public virtual void SetVisibleShadow(bool _visible)
		{
			if(shadowObj != null)
			{
				shadowObj.SetActive(_visible);
			}
		}
		
		/// <summary>
		/// Rejects a material if its shader name contains any disabled shader entry or its own name
		/// contains any disabled material entry; the match is case-sensitive.
		/// </summary>
		private bool IsEnabledMaterial(Material mat)
		{
			foreach(string shaderName in disalbeShaderNameList)
			{
				if(mat.shader.name.IndexOf(shaderName) != -1)
				{
					return false;
				}
			}
			foreach(string matName in disalbeMaterialNameList)
			{
				if(mat.name.IndexOf(matName) != -1)
				{
					return false;
				}
			}

			return true;
		}
	}


}
