/*
 * Builds a textured quad for one game object, cut from a rectangle of its texture and placed in
 * front of a camera. Each frame it repositions the quad, sends mouse-up taps on its own collider
 * to a callback and copies color changes into the vertex colors. Setup waits for the first Update,
 * which calls Initialize, and SetTexture runs it again. The mesh, currentCamera and
 * oldViewPosition are shared between Initialize and the per-frame methods. Materials are shared
 * across instances through the static matTable.
 */
using UnityEngine;
using System;
using System.Collections;

public class Base2DViewBehaviour : MonoBehaviour
{
	/// <summary>
	/// Keyed by texture.name, so a later texture whose name was already seen gets the material
	/// built for the first one, along with that material's mainTexture.
	/// </summary>
	public static Hashtable matTable = new Hashtable();
	
	public Camera targetCamera;
	public Texture texture;
	/// <summary>
	/// Pixel offset of the source rectangle inside the texture, with Y counted down from the top
	/// edge.
	/// </summary>
	public float textureX;
	public float textureY;
	public Vector3 viewPosition = new Vector3();
	public bool isParentCameraTransform = true;
	/// <summary>
	/// Size in texture pixels of the source rectangle; the perspective branch of Initialize also
	/// scales the quad by these against a 480x720 reference.
	/// </summary>
	public float textureW = 512;
	public float textureH = 90;
	public Color color = Color.white;
	/// <summary>
	/// Last color written into the mesh; Update compares color with it to decide whether
	/// UpdateColor must run.
	/// </summary>
	private Color oldColor = Color.white;


	private bool isFirstUpdate = true;
	private Vector3 oldViewPosition = new Vector3();
	
	private Camera currentCamera;
	private Action<GameObject> onTouchDelegate = null;
	
	private Mesh mesh;
	
	
	/// !!!!! methods !!!!!
	private void Awake()
	{
	}
	
	// Use this for initialization
	void Start ()
	{

    }
	
	// Update is called once per frame
	void Update ()
	{
		// The flag is cleared even when Initialize returns early because texture is null, so a
		// texture assigned later only takes effect through SetTexture.
		if (isFirstUpdate == true)
		{
			//未初期化だったら初期化する
			Initialize();
			isFirstUpdate = false;
		}
	
		UpdateViewPosition();
		UpdateTouch();
		
		if (color != oldColor)
		{
			//色情報がもしチェック前と違ってたら
			UpdateColor();
		}
	}
	
	/// <summary>
	/// 初期化処理
	/// </summary>
	private void Initialize()
	{
		//テクスチャが指定されてなかったら処理を飛ばす
		if (texture == null)
		{
			// With no texture nothing is built, not even currentCamera, so later per-frame calls
			// find it null.
			return;
		}
		
		//描画カメラが設定されてなかったらメインカメラにセットする
		currentCamera = targetCamera;
		// Falls back to Camera.main when no target camera is set.
		if (currentCamera == null)
		{
			currentCamera = Camera.main;
		}
		
		float w = 0;
		float h = 0;
		
		//カメラのnearプレーンと重ならない位置に移動する
        float z = currentCamera.near + 0.0001f;
		
		//カメラの子になるか調べる
		if (isParentCameraTransform == true)
		{
			//親以上の時は、rootになってたら、根元を探してそいつをカメラの子にする
			GameObject rootTransformObject = base.gameObject.transform.root.gameObject;
			//自身の子じゃない時だけ
			if (rootTransformObject != null)
			{
				// Reparenting keeps the world pose, so the saved local pose is written back
				// afterwards to become the offset from the camera.
				Vector3 rootLocalPosition = rootTransformObject.transform.localPosition;
				Quaternion rootLocalRotation = rootTransformObject.transform.localRotation;
				
				rootTransformObject.transform.parent = currentCamera.transform;
				rootTransformObject.transform.localPosition = rootLocalPosition;
				rootTransformObject.transform.localRotation = rootLocalRotation;
			}
			else
			{
				//rootじゃなかったら自分限定でセットする
				base.gameObject.transform.parent = currentCamera.transform;
			}
		}
		
		//テクスチャとマテリアルの紐付け
		Material mat = null;
		// The first texture with a given name creates and caches its material, and later ones
		// reuse that material.
		if (matTable.ContainsKey(texture.name) == true)
		{
			//既にあるテクスチャだったらそれを使う
			mat = matTable[texture.name] as Material;
		}
		else
		{
			//テクスチャがDictionaryになかったたら、新規
			string materialUrl = "Material/Base2DView";
			// The material loaded from Resources is cloned before mainTexture is set on it, so the
			// loaded asset itself is not changed.
			mat = UnityEngine.Object.Instantiate(Resources.Load(materialUrl)) as Material;
			mat.name = "Base2DView_" + texture.name;
			mat.mainTexture = texture;
			matTable.Add(texture.name, mat);
		}

		//描画コンポーネントをセットする
		MeshRenderer render = base.gameObject.GetComponent<MeshRenderer>();
		if (render == null)
		{
			render = base.gameObject.AddComponent<MeshRenderer>();
		}
		// Assigning .material gives this renderer its own material instance.
		render.material = mat;

		//メッシュの構成
		MeshFilter mesh = base.gameObject.GetComponent<MeshFilter>();
		if (mesh == null)
		{
			mesh = base.gameObject.AddComponent<MeshFilter>();
		}
		
		// Each Initialize call assigns a fresh Mesh, so SetTexture rebuilds the geometry from
		// scratch.
		mesh.mesh = new Mesh();
		this.mesh = mesh.sharedMesh;
		this.mesh.name = "Base2DView";
		
		//プレーンのサイズを求める
		if (currentCamera.isOrthoGraphic == true)
		{
			//正射影の場合は焼き込み済みと考える
    		w = texture.width / 2;
    		// Orthographic: the half sizes are half the texture's pixel size, computed in integer
    		// division. A 257x128 texture gives w=128 and h=64.
    		h = texture.height / 2;
    	}
    	else
    	{
			//カメラのtanを求める
			//視野角は垂直方向の2倍の全視野角
			float halfVfov = currentCamera.fieldOfView * 0.5f;
			//SetPassライブラリに合わせるためにラジアンに変換する
			float halfVfovWithRadian = Mathf.Deg2Rad * halfVfov;
			// Perspective: tan of the half vertical field of view times z gives the half height of
			// the visible plane at that depth.
			float verticalTan = Mathf.Tan(halfVfovWithRadian);
			//プレーンのサイズを求める
    		h = verticalTan * Mathf.Abs(z);
    		//細長くなっちゃうので、3:2くらいのしておく
			float xOfs = 2f/3f;
			//左右急に広く見えてしまうので、元の横幅を計算する（画面を横にするとすぐ現われるっぽいので、保険的に演算）
			float oldRatio = Screen.width * currentCamera.rect.width / (Screen.height * currentCamera.rect.height) / xOfs;
			//3:2だと妙に狭いので、広く表示して（カメラの位置が手前すぎるか？）
    		w = h * xOfs * (textureW / 480);
    		//高さを指定する
    		h = h * (textureH / 720);
    		
			//元に戻しとく
    		w *= oldRatio;
    		// Example with fieldOfView 60, near 0.3, a full 480x800 screen, textureW 512 and
    		// textureH 90. The base half height is 0.577*0.3001≈0.1732, and oldRatio is
    		// 0.6/(2/3)=0.9. That gives w≈0.1732*2/3*1.0667*0.9≈0.111 and
    		// h≈0.1732*0.125*0.9≈0.0195.
    		h *= oldRatio;
    	}
	
		//メッシュの四隅の位置を指定する
		this.mesh.vertices = new Vector3[]{
				new Vector3(-w, h, z),
				new Vector3( w, h, z),
				new Vector3( w,-h, z),
				new Vector3(-w,-h, z)
			};
		// The two triangles cover the quad. Their order (top-left, top-right, bottom-right) is
		// clockwise as seen from the camera, which Unity draws as the front face.
		this.mesh.triangles = new int[]{
				0,1,2,
				2,3,0
		};
		// Every vertex starts with color; SetAlpha and UpdateColor later rewrite these colors.
		this.mesh.colors = new Color[]{color,color,color,color};
		//テクスチャの座標を指定する
		if (texture != null)
		{
			float u1, u2, v1, v2;
			float uSize = 1, vSize = 1;
			
			// The UV size is the source rectangle as a fraction of the texture, for example
			// 512/1024 = 0.5 across.
			uSize = textureW / texture.width;
			vSize = textureH / texture.height;
			
			u1 = textureX / texture.width;
			u2 = u1 + uSize;
			
			// V runs upward from the bottom while textureY runs down from the top, hence the flip.
			// With height 256, textureY 0 and textureH 90, this gives v1=1 and v2≈0.648.
			v1 = ((texture.height - textureY)) / texture.height;
			v2 = v1 - vSize;

			this.mesh.uv = new Vector2[]{
					new Vector2(u1, v1),							// (left , top)
					new Vector2(u2, v1),							// (right, top)
					new Vector2(u2, v2),							// (right, bottom)
					new Vector2(u1, v2)							// (left , bottom)
				};
		}
		else
		{
			this.mesh.uv = new Vector2[]{
					new Vector2(0, 1),
					new Vector2(1, 1),
					new Vector2(1, 0),
					new Vector2(0, 0)
				};
		}

		//メッシュをカメラ基点に座標指定する
		UpdateViewPosition(false);
		
		//タッチ用のコリジョン
		BoxCollider col = base.gameObject.GetComponent<BoxCollider>();
		// Unity fits a newly added BoxCollider to the existing mesh bounds, which is why it is
		// added after the mesh. An existing collider is kept as it is, even when SetTexture
		// changes the size.
		if (col == null)
		{
			base.gameObject.AddComponent(typeof(BoxCollider));
		}
	}
	

	/// <summary>
	/// テクスチャを切り替える
	/// </summary>
	/// <param name='tex'>
	/// 新しくセットするテクスチャ
	/// </param>
	public void SetTexture(Texture tex)
	{
		texture = tex;
		// Runs the full setup again: reparenting, material lookup, new mesh and position.
		Initialize();
	}
	
	/// <summary>
	/// テクスチャのアルファを指定する
	/// </summary>
	/// <param name='a'>
	/// 0 .. 1.0f .. 1
	/// </param>
	public void SetAlpha(float a)
	{
		// mesh stays null until Initialize has built it. mesh.colors returns a copy, so the array
		// is rebuilt and assigned back. color and oldColor are left unchanged, so a later color
		// change restores the alpha of color.
		Color[] colors = new Color[mesh.colors.Length];
		for (int i = 0; i < colors.Length; i ++)
		{
			colors[i] = mesh.colors[i];
			colors[i].a = a;
		}
		
		mesh.colors = colors;
	}
	
	/// <summary>
	/// タッチイベントのデリゲート
	/// </summary>
	/// <param name='del'>
	/// タッチされたゲームオブジェクトを受け取るデリゲートメソッド。
	/// </param>
	public void SetTouchDelegate(Action<GameObject> del)
	{
		// Replaces any earlier callback; null turns touch checks off.
		this.onTouchDelegate = del;
	}

	
	/// <summary>
	/// メッシュの座標を反映する
	/// </summary>
	private void UpdateViewPosition(bool isNotSamePosition = true)
	{
		// currentCamera stays null until Initialize succeeds, so nothing is positioned before
		// then.
		if (base.gameObject == null || currentCamera == null)
		{
			return;
		}
		
		//座標が一緒だったらやめとく(サイズが違っても処理しない)
		if (isNotSamePosition == true &&
			oldViewPosition.x == viewPosition.x &&
			oldViewPosition.y == viewPosition.y &&
			oldViewPosition.z == viewPosition.z)
		{
			// Only a position change counts here. Initialize passes false to force placement,
			// since a size change alone would not trigger an update.
			return;
		}
		
		
		float w = 0;
		float h = 0;
		
		if (currentCamera.isOrthoGraphic == true)
		{
			//正射影の時は、そのままセットする
			w = this.viewPosition.x;
			// Orthographic: viewPosition.x and y are used directly as local offsets.
			h = this.viewPosition.y;
		}
		else
		{
			float z = currentCamera.near;
			
			//カメラのtanを求める
			//視野角は垂直方向の2倍の全視野角
			float halfVfov = currentCamera.fieldOfView * 0.5f;
			//SetPassライブラリに合わせるためにラジアンに変換する
			float halfVfovWithRadian = Mathf.Deg2Rad * halfVfov;
			float verticalTan = Mathf.Tan(halfVfovWithRadian);
			//プレーンのサイズを求める
    		h = verticalTan * Mathf.Abs(z);
    		//細長くなっちゃうので、3:2くらいのしておく
			float xOfs = 2f/3f;
			// Perspective: viewPosition is mapped onto a 480x720 reference at the near plane. With
			// fov 60 and near 0.3, y=360 gives h≈0.1732 (the top edge) and x=240 gives w≈0.115.
			w = h * xOfs * (this.viewPosition.x / 240);
			h = h * (this.viewPosition.y / 360);
		}
		
		// The depth comes straight from viewPosition.z and is not scaled.
		base.gameObject.transform.localPosition = new Vector3(w, h, this.viewPosition.z);
		// Remembered so that the next frame skips work when the position is unchanged.
		oldViewPosition = this.viewPosition;
	}
	
	/// <summary>
	/// Screen->Worldの変換を行い、Colliderにヒットしたゲームオブジェクト情報を取得する
	/// </summary>
	private void UpdateTouch()
	{
		if (onTouchDelegate != null)
		{
			//デリゲートがあるだけ処理する
			if (Input.GetMouseButtonUp(0))
			{
				//マウスのボタンが上がってたらチェックする。タップ終わり点情報返す
				//カメラはこのオブジェクトに適用されているCameraを使う
				
				//センサーの位置をスクリーンからワールドに変換する
				Ray ray = currentCamera.ScreenPointToRay(Input.mousePosition);
				
				//ヒットチェック
				RaycastHit hit;
				// Only this object's own collider is tested, so overlapping views each run their
				// own check, and each can fire on the same release.
				bool isRayCast = this.collider.Raycast(ray, out hit, Mathf.Infinity);

				if (isRayCast == true)
				{
					//デリゲートコールバック
					onTouchDelegate(this.gameObject);
				}
			}
		}
	}
	
	/// <summary>
	/// 色情報が変更されたときに呼ばれる
	/// </summary>
	private void UpdateColor()
	{
		// Before the mesh exists, oldColor is not updated, so the check repeats every frame until
		// Initialize has built the mesh.
		if (mesh != null)
		{
			Color[] colors = this.mesh.colors;
			for (int i = 0; i < colors.Length; i ++)
			{
				colors[i] = this.color;
			}
			// The colors getter returns a copy, so the array must be assigned back for the change
			// to show.
			this.mesh.colors = colors;
			
			oldColor = color;
		}
	}
}
