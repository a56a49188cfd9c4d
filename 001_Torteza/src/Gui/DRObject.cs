/*
 * Keeps a tree of 2D drawable nodes and turns each node's position, scale, rotation, alpha,
 * priority and hidden bits into values combined with its parents, ready for drawing in screen
 * space. Setters mark dirty bits in m_Update_flag, and flag_update pushes those bits down to every
 * descendant. The calculate methods and getMatrix recompute a value only while its bit is set,
 * asking the parent for its value first, then clear the bit. DR2DRectObject turns the combined
 * matrix into four screen-space corner points with a depth taken from priority. Each node
 * registers itself with DRLayer2D when it is built and leaves it in Destroy.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Gui
{
/// <summary>
/// DR2DObject
/// 2D座標系基準オブジェクト
/// UnityのワールドをUGUI座標系へ変換を行える様にしたクラス
/// 座標系設定とWorldでも同期を取れる様にしている
/// Unity内の座標設定はUIは 1/32.0f をベースにスクリーンのサイズに合わせて拡縮している
/// </summary>
public class DR2DObject
{
	//更新フラグ用
	public const uint UPDATE_FLAG_SELFMATRIX		= 1<<0;		  //自分の行列を更新
	public const uint UPDATE_FLAG_MATRIX			= 1<<1;		  //親も含めた行列の更新
	public const uint UPDATE_FLAG_POINT 			= 1<<2;		  //描画位置を更新
	public const uint UPDATE_FLAG_PRIORITY			= 1<<3;		  //プライオリティ更新
	public const uint UPDATE_FLAG_ALPHA				= 1<<4;		  //アルファ値を更新
	public const uint UPDATE_FLAG_HIDDEN			= 1<<5;		  //表示状態が変更
	public const uint UPDATE_FLAG_TEXTURE			= 1<<6;		  //テクスチャの座標変更
	/// <summary>
	/// 0x7F is the OR of the seven bits above, so setting it marks every cached value stale.
	/// </summary>
	public const uint UPDATE_FLAG_ALL				= 0x7F;		  //全部のフラグ
	
	protected int			m_QueueLevel 		= 0;	   //キューの順番
	protected int			m_RenderType		= 0;	   //自分のレンダリングの種類

//アフィン変換用パラメータ
	protected float			m_PosX				= 0;       //座標位置
	protected float			m_PosY				= 0;       //座標位置
	protected float			m_ScaleX			= 1.0f;	   //拡大X
	protected float			m_ScaleY			= 1.0f;	   //拡大Y
	/// <summary>
	/// Rotations are kept as whole degrees, so the Radian setters lose any fraction of a degree.
	/// </summary>
	protected int			m_Rotate			= 0;	   //回転角度
	protected int			m_RotateY			= 0;	   //回転角度
	protected int			m_RotateX			= 0;	   //回転角度
	protected float			m_Alpha				= 1.0f;	   //アルファ値
	protected bool			m_DirectScreen		= false;   //スクリーン直接指定
	protected uint			m_HiddenFlag		= 0;	   //非表示フラグ
	protected int			m_Priority			= 0;	   //優先度

//内部用パラメータ
	protected uint			m_Update_flag		= UPDATE_FLAG_ALL;	   //フラグの更新情報
	/// <summary>
	/// m_SelfMatrix holds only this node's own transform; m_Matrix is the parent chain's matrix
	/// times m_SelfMatrix.
	/// </summary>
	protected Matrix4x4		m_SelfMatrix		= new Matrix4x4();	   //行列
	protected Matrix4x4		m_Matrix			= new Matrix4x4();	   //行列
	/// <summary>
	/// The three hierarchical caches are valid only while their update bit is clear.
	/// </summary>
	protected int			m_HierarchicalPri	= 0;	   //階層込みのプライオリティ
	protected uint			m_HierarchicalHidden= 0;	   //階層込みの非表示フラグ
	protected float			m_HierarchicalAlph	= 0;	   //階層込みのアルファ
	protected DR2DObject    m_Parent;				   //自分のオーナーを保存
	protected List<DR2DObject> m_Children = new List<DR2DObject>();  //子オブジェクト
	public string filename;

	//====================================
	//コンストラクタ　デストラクタ
	//なんか作った時のファイル名調べてる
	//====================================
	public DR2DObject()
	{
		// Every bit starts set, so the first calculate call computes all values from scratch.
		m_Update_flag |= UPDATE_FLAG_ALL;
		DRLayer2D.AddObject(this);
		
		filename = string.Empty;
		System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace(true);
		for(int n=0;n<10;n++){
			System.Diagnostics.StackFrame sf = st.GetFrame(3+n);
			if(sf == null)break;

			int ln = sf.GetFileLineNumber();
			string fn = sf.GetFileName();
			if(ln==0)continue;
			filename = fn + "::" + ln;
			break;
		}
	}
	/// <summary>
	/// The finalizer passes false, so the base class does not touch DRLayer2D from the finalizer
	/// thread.
	/// </summary>
	~DR2DObject(){ Destroy(false); }

	//====================================
	//リスト削除
	//====================================
	public void Destroy(){ Destroy(true); System.GC.SuppressFinalize(this); }
	/// <summary>
	/// Only an explicit Destroy() passes true, which removes the node from DRLayer2D.
	/// </summary>
	public virtual void Destroy(bool disposing)
	{
		if (disposing) { DRLayer2D.RemoveObject(this); }
	}

	//DrawRenderが派生してたら、描画を行ってください
	public virtual void DrawRender(){ }

	//該当描画パーツが透明であるか
	public virtual bool isTransparent(){ return false; }

	//子もいっしょに全部デストロイ
	public void DestroyWithChild()
	{
		// Destroys descendants depth-first, from the last child to the first, before destroying
		// the node itself.
		int n, cnt = m_Children.Count;
		for(n=cnt-1; n>=0; n--){
			m_Children[n].DestroyWithChild();
		}
		Destroy();
	}
	public void DestroyOnlyChild()
	{
		int n, cnt = m_Children.Count;
		for(n=cnt-1; n>=0; n--){
			m_Children[n].DestroyWithChild();
		}
	}

//プロパティ
	public List<DR2DObject> Children{ get{return m_Children;} }


	//スクリーン空間で直接指定
	public void SetDirectScreen(){ m_DirectScreen = true; }
	public bool IsDirectScreen(){ return m_DirectScreen; }

	//レンダータイプをゲット
	public int RenderType{ get{return m_RenderType;} }

	//階層込みのプライオリティ
	public int HierarchicalPri{ get{return m_HierarchicalPri;} }
	public uint HierarchicalHidden{ get{return m_HierarchicalHidden;} }
	public float HierarchicalAlph{ get{return m_HierarchicalAlph;} }

	//テクスチャ
	public virtual Texture Texture
	{
		get{return null;}
		set{}
	}

	//プロパティ
	public virtual int QueueLevel
	{
		set{m_QueueLevel = value;}
		get{return m_QueueLevel;}
	}

	public int priority
	{
		set{
			if(m_Priority == value)return;
			m_Priority = value;
			flag_update(UPDATE_FLAG_PRIORITY);
		}
		get{return m_Priority;}
	}

	public uint hidden
	{
		set{
			if(m_HiddenFlag == value)return;
			m_HiddenFlag = value;
			flag_update(UPDATE_FLAG_HIDDEN);
		}
		get{return m_HiddenFlag;}
	}

	public void SetDispFlag(int nBit, bool bDisp)
	{
		uint befFlg = m_HiddenFlag;
		if(bDisp==false){
			// nBit & 0x1F keeps the shift between 0 and 31; for example, nBit 33 acts on bit 1.
			// Dirty bits are raised only when the mask really changes.
			m_HiddenFlag |=  (uint)(1<<(nBit&0x1F));
		}
		else{
			m_HiddenFlag &= ~((uint)(1<<(nBit&0x1F)));
		}
		if(befFlg == m_HiddenFlag)return;
		flag_update(UPDATE_FLAG_HIDDEN);
	}
	public bool GetDispFlag(int nBit)
	{
		return (m_HiddenFlag&(1<<nBit))==0;
	}

	//アフィン変換用パラメータ
	public float x
	{
		set{
			if(m_PosX == value)return;
			m_PosX = value;
			flag_update(UPDATE_FLAG_SELFMATRIX|UPDATE_FLAG_MATRIX|UPDATE_FLAG_POINT);
		}
		get{return m_PosX;}
	}
	public float y
	{
		set{
			if(m_PosY == value)return;
			m_PosY = value;
			flag_update(UPDATE_FLAG_SELFMATRIX|UPDATE_FLAG_MATRIX|UPDATE_FLAG_POINT);
		}
		get{return m_PosY;}
	}
	public void SetPosition(float x, float y)
	{
		if(m_PosX == x && m_PosY == y)return;
		m_PosX = x;
		m_PosY = y;
		flag_update(UPDATE_FLAG_SELFMATRIX|UPDATE_FLAG_MATRIX|UPDATE_FLAG_POINT);
	}

	public float scale_x
	{
		set{
			if(m_ScaleX == value)return;
			m_ScaleX = value;
			flag_update(UPDATE_FLAG_SELFMATRIX|UPDATE_FLAG_MATRIX|UPDATE_FLAG_POINT);
		}
		get{return m_ScaleX;}
	}
	public float scale_y
	{
		set{
			if(m_ScaleY == value)return;
			m_ScaleY = value;
			flag_update(UPDATE_FLAG_SELFMATRIX|UPDATE_FLAG_MATRIX|UPDATE_FLAG_POINT);
		}
		get{return m_ScaleY;}
	}
	public void SetScale(float x, float y)
	{
		if(m_ScaleX == x && m_ScaleY == y)return;
		m_ScaleX = x;
		m_ScaleY = y;
		flag_update(UPDATE_FLAG_SELFMATRIX|UPDATE_FLAG_MATRIX|UPDATE_FLAG_POINT);
	}

	public int Rotate
	{
		set{
			if(m_Rotate == value)return;
			m_Rotate = value;
			flag_update(UPDATE_FLAG_SELFMATRIX|UPDATE_FLAG_MATRIX|UPDATE_FLAG_POINT);
		}
		get{return m_Rotate;}
	}
	public int RotateY
	{
		set{
			if(m_RotateY == value)return;
			m_RotateY = value;
			flag_update(UPDATE_FLAG_SELFMATRIX|UPDATE_FLAG_MATRIX|UPDATE_FLAG_POINT);
		}
		get{return m_RotateY;}
	}
	public int RotateX
	{
		set{
			if(m_RotateX == value)return;
			m_RotateX = value;
			flag_update(UPDATE_FLAG_SELFMATRIX|UPDATE_FLAG_MATRIX|UPDATE_FLAG_POINT);
		}
		get{return m_RotateX;}
	}

	public float Radian
	{
		// The value is truncated to whole degrees; 1.0 radian gives 57.29…, which is stored as 57.
		set{Rotate = (int)(value*180/Mathf.PI);}
		get{return m_Rotate * Mathf.PI / 180.0f;}
	}
	public float RadianY
	{
		set{RotateY = (int)(value*180/Mathf.PI);}
		get{return m_RotateY * Mathf.PI / 180.0f;}
	}
	public float RadianX
	{
		set{RotateX = (int)(value*180/Mathf.PI);}
		get{return m_RotateX * Mathf.PI / 180.0f;}
	}

	public float alpha
	{
		set{
			// Alpha is clamped to 0..1 before the comparison, so setting 1.5 on a node whose alpha
			// is already 1 changes nothing.
			float a = Mathf.Clamp01(value);
			if(m_Alpha == a)return;
			m_Alpha = a;
			flag_update(UPDATE_FLAG_ALPHA);
		}
		get{return m_Alpha;}
	}


	//フラグの更新
	public void flag_update(uint flag)
	{
		// Children inherit every dirty bit because their combined values depend on this node's
		// values.
		m_Update_flag |= flag;
		foreach(DR2DObject chi in m_Children){
			chi.flag_update(flag);
		}
	}

	//フラグの更新があるかチェック
	public bool isFlagUpdate(uint flag){ return (m_Update_flag&flag)!=0; }

	//親とのリンク
	public DR2DObject parent
	{
		set{
			if(m_Parent == value)return;
			if(m_Parent != null){
				m_Parent.Children.Remove(this);
			}
			m_Parent = value;
			if(value != null){
				value.Children.Add(this);
			}
			// A new parent changes every combined value, so all bits are marked on this node and
			// its subtree.
			flag_update(UPDATE_FLAG_ALL);
		}
		get{ return m_Parent; }
	}

	//子を取得
	public DR2DObject GetChild(string name)
	{
		return null;
	}

	//行列取得
	public Matrix4x4 getMatrix()
	{
		// makeMatrix runs first because rebuilding the local matrix sets UPDATE_FLAG_MATRIX, and
		// that bit must be set before the check below.
		makeMatrix();
		if((m_Update_flag&(UPDATE_FLAG_MATRIX))==0){
			//行列の更新が不要なのでそのまま返す
			return m_Matrix;
		}
		if(m_Parent!=null){
			Matrix4x4 parentMatrix = m_Parent.getMatrix();
			m_Matrix = parentMatrix *  m_SelfMatrix;
		}
		else{
			m_Matrix = m_SelfMatrix;
		}
		m_Update_flag &= ~UPDATE_FLAG_MATRIX;
		return m_Matrix;
	}

	protected virtual void makeMatrix()
	{
		if((m_Update_flag&(UPDATE_FLAG_SELFMATRIX))==0)return ;	//更新されていなら

		Vector3 pos = new Vector3(m_PosX, m_PosY, 0);
		// Only root nodes have their position multiplied by the screen rate; children are placed
		// in their parent's already scaled space.
		if(m_Parent==null){
			pos.x *= DRLayer2D.ScreenRateX;
			pos.y *= DRLayer2D.ScreenRateY;
		}
		//回転していない場合は回転の計算をしない
		if(m_Rotate == 0 && m_RotateY == 0 && m_RotateX == 0)
		{
			m_SelfMatrix = Matrix4x4.identity;
			m_SelfMatrix.m00 = m_ScaleX;
			m_SelfMatrix.m11 = m_ScaleY;
			m_SelfMatrix.m03 = pos.x;
			m_SelfMatrix.m13 = pos.y;
		}

		//3D用の行列設定
		else {
			Vector3 scale = new Vector3(m_ScaleX, m_ScaleY, 1);
			Quaternion rot;
			Quaternion roty;
			Quaternion rotx;
			float r;
			
			// The degrees are turned into a half-angle in radians, as a quaternion needs. For
			// Rotate = 90, r = π/4, which gives (0, 0, sin45°, cos45°), a 90° turn about Z.
			r = m_Rotate * (Mathf.PI / 360);	//ラジアンに直して半分
			rot = new Quaternion(0, 0, Mathf.Sin(r), Mathf.Cos(r));
			r = m_RotateY * (Mathf.PI / 360);	//ラジアンに直して半分
			roty = new Quaternion(0, Mathf.Sin(r), 0, Mathf.Cos(r));
			r = m_RotateX * (Mathf.PI / 360);	//ラジアンに直して半分
			rotx = new Quaternion(Mathf.Sin(r), 0, 0, Mathf.Cos(r));
			// With this product order, the Z rotation is applied first, then X, then Y.
			rot = roty * rotx * rot;
			m_SelfMatrix.SetTRS(pos, rot, scale);
		}
		m_Update_flag &= ~(UPDATE_FLAG_SELFMATRIX);
		m_Update_flag |= UPDATE_FLAG_MATRIX; //親込みの行列も更新する
	}

	//アルファ値の更新
	public virtual float calculateAlpha()
	{
		// The parent's calculateAlpha returns its cached value unless it is dirty too, so a clean
		// chain is not walked again.
		if((m_Update_flag&(UPDATE_FLAG_ALPHA))==0)return m_HierarchicalAlph;	//更新されていなら

		m_HierarchicalAlph = m_Alpha;
		if(m_Parent != null){
			m_HierarchicalAlph *= m_Parent.calculateAlpha();
		}
		m_Update_flag &= ~(UPDATE_FLAG_ALPHA);
		return m_HierarchicalAlph;
	}

	public virtual int calculatePriority()
	{
		if((m_Update_flag&(UPDATE_FLAG_PRIORITY))==0)return m_HierarchicalPri;

		// Priority adds up along the chain; a parent with 10 and a child with 3 give the child 13.
		m_HierarchicalPri = m_Priority;
		if(parent != null){
			m_HierarchicalPri += m_Parent.calculatePriority();
		}
		m_Update_flag &= ~(UPDATE_FLAG_PRIORITY);

		return m_HierarchicalPri;
	}
	public virtual uint calculateHidden()
	{
		if((m_Update_flag&(UPDATE_FLAG_HIDDEN))==0)return m_HierarchicalHidden;

		// Hidden bits are ORed along the chain, so a bit hidden on any ancestor hides the node.
		m_HierarchicalHidden = m_HiddenFlag;
		if(parent != null){
			m_HierarchicalHidden |= m_Parent.calculateHidden();
		}
		m_Update_flag &= ~(UPDATE_FLAG_HIDDEN);

		return m_HierarchicalHidden;
	}
	//描画用の座標を計算
	public virtual void calculatePoint()
	{
		// The base class has no geometry; it only clears the point bit.
		m_Update_flag &= ~(UPDATE_FLAG_POINT);
	}
	//描画用のテクスチャ座標を計算
	public virtual void calculateTexturePos()
	{
		m_Update_flag &= ~(UPDATE_FLAG_TEXTURE);
	}
}

/// <summary>
/// DR2DRectObject
/// サイズのあるオブジェクトにしてみた（DR2DOBjectから派生）
/// </summary>
public class DR2DRectObject : DR2DObject
{
	protected int m_Width;	 //幅
	protected int m_Height; //高さ

	//描画用の座標を計算用
	protected Vector3[] m_HierarchicalPoint = new Vector3[4];

	//====================================
	//コンストラクタ
	//====================================
	public DR2DRectObject(){}

	public int w
	{
		set{
			if(m_Width == value)return;
			m_Width = value;
			flag_update(UPDATE_FLAG_POINT);
		}
		get{return m_Width;}
	}
	public int h
	{
		set{
			if(m_Height == value)return;
			m_Height = value;
			flag_update(UPDATE_FLAG_POINT);
		}
		get{return m_Height;}
	}
	public void SetWH(int w, int h)
	{
		if(m_Width == w && m_Height == h)return;
		m_Width = w;
		m_Height = h;
		flag_update(UPDATE_FLAG_POINT);
	}

	/// <summary>
	/// Fills m_HierarchicalPoint in a fixed order: (-w/2, +h/2), (-w/2, -h/2), (+w/2, -h/2), (+w/2,
	/// +h/2) before the transform is applied. The direct-screen branch fills the array in the same
	/// order.
	/// </summary>
	public override void calculatePoint()
	{
		if((m_Update_flag&UPDATE_FLAG_POINT)==0)return;

		if(m_DirectScreen == false){
			Matrix4x4 mat = getMatrix();

			// The half extents are scaled by ScreenScaleMin, so a 100×50 rect is ±50 by ±25 times
			// that factor around the node's origin.
			Vector3 topLeft = new Vector3(-(m_Width * 0.5f * DRLayer2D.ScreenScaleMin), (m_Height * 0.5f * DRLayer2D.ScreenScaleMin));
			Vector3 bottomRight = new Vector3(topLeft.x, -topLeft.y); 
			Vector3 bottomLeft = new Vector3(-topLeft.x, -topLeft.y);
			Vector3 topRight	= new Vector3(-topLeft.x, topLeft.y);

			// Matrix4x4 is a struct, so only this local copy is changed. Its Y translation is
			// flipped to screen space; with a screen height of 1080, a Y of 100 becomes 980.
			mat[1,3] = DRLayer2D.DeviceScreenHeight - mat[1,3];
			m_HierarchicalPoint[0] = mat.MultiplyPoint3x4(topLeft);
			m_HierarchicalPoint[1] = mat.MultiplyPoint3x4(bottomRight);
			m_HierarchicalPoint[2] = mat.MultiplyPoint3x4(bottomLeft);
			m_HierarchicalPoint[3] = mat.MultiplyPoint3x4(topRight);
		}
		else{
			// Direct-screen mode ignores the matrix and rotation and uses the raw position. For
			// position (10, 20), size 100×50, scale 1 and height 1080, X runs from 10 to 110 and Y
			// from 1060 down to 1010.
			float left = m_PosX;
			float right = DRLayer2D.DeviceScreenHeight - m_PosY;
			float top = left + (m_Width * m_ScaleX);
			float bottom = right - (m_Height * m_ScaleY);

			m_HierarchicalPoint[0].x = left;
			m_HierarchicalPoint[0].y = right;
			m_HierarchicalPoint[1].x = left;
			m_HierarchicalPoint[1].y = bottom;
			m_HierarchicalPoint[2].x = top;
			m_HierarchicalPoint[2].y = bottom;
			m_HierarchicalPoint[3].x = top;
			m_HierarchicalPoint[3].y = right;
		}

		// Depth comes from the combined priority; a priority of 5 gives z = 0.001.
		float z = calculatePriority() * 0.0002f;
		m_HierarchicalPoint[0].z = z;
		m_HierarchicalPoint[1].z = z;
		m_HierarchicalPoint[2].z = z;
		m_HierarchicalPoint[3].z = z;

		m_Update_flag &= ~UPDATE_FLAG_POINT;
	}
}

}
