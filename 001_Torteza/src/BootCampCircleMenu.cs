/*
 * Lays the menu items out on an arc around a root object and turns that root like a dial, so the
 * item whose angular slot holds the current angle is selected, enlarged and drawn on top. Start
 * collects the child items, wires their drag, press and click callbacks to this menu and places
 * them. A drag turns the dial within its end stops; a release or a click tweens it with iTween to
 * a slot centre. UpdateUI lights each item's effect from the home info, and does nothing until
 * SetInfo has supplied it.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// ブートキャンプ・円状メニュー.
/// </summary>
public class BootCampCircleMenu : MonoBehaviour
{
// 定数
	/// <summary>アイテム間の角度.</summary>
	const float ITEM_ANGLE = 40.0f;

	/// <summary>
	/// メニューの種類.
	/// </summary>
	enum ItemType
	{
		Party = 0,
		Quest = 1,
		Mission = 2,
		End = 3,
	}
	
// インスペクタ参照

	/// <summary>メニューのパネル.</summary>
	public BootCampMenuPanel menuPanel;
	
	/// <summary>ホームインフォ.</summary>
	BootCampHomeInfo homeInfo;
	
	/// <summary>
	/// アイテムリスト.
	/// 一番上から表示順に並ぶ.（ホームの配置に合わせている）
	/// </summary>
	public List<BootCampCircleItem> itemList = new List<BootCampCircleItem>();
	
	/// <summary>
	/// ルートオブジェクト.
	/// 回転させるために大元のオブジェクトを回す必要がある
	/// </summary>
	public GameObject rootGameObj;
	
	/// <summary>
	/// 選択中のアイテムインデックス.
	/// </summary>
	int menuIndex = 1;
	
	/// <summary>
	/// メニュー開始時の角度.（ドラッグ終了時の角度を保持しておく）
	/// </summary>
	float rootAngle = 0.0f;
	
	/// <summary>
	/// アイテム範囲（長さ）.
	/// </summary>
	public float itemRange = 200.0f;
	/// <summary>
	/// 角度にして何度ごとに並ぶか.
	/// </summary>
	public float itemAngleOne = ITEM_ANGLE;
	/// <summary>
	/// 基準となるパネルの深さ.
	/// </summary>
	public int baseItemPanelDepth = 15;

	/// <summary>
	/// 自動センタリング中かどうか.
	/// </summary>
	bool isAutoCenter = false;

///////////////////////////////////////////////////////
// メソッド

	/// <summary>
	/// ホーム情報を設定する.
	/// </summary>
	public void SetInfo( BootCampHomeInfo info )
	{
		homeInfo = info;
		
		// Refreshes the effects at once, so a caller needs no separate UpdateInfo call after
		// setting new info.
		UpdateUI();
	}
	
	/// <summary>
	/// 表示、非表示切替
	/// </summary>
	public void SetVisible(bool _visible)
	{
		this.gameObject.SetActive( _visible );
		
		if( menuPanel!=null ){
			// The panel is a separate object, so it has to be shown and hidden along with the
			// menu.
			menuPanel.gameObject.SetActive( _visible );
		}
		
		if( _visible ){
			UpdateUI();
		}
	}
	
	/// <summary>
	/// 表示中にデータ更新.
	/// </summary>
	public void UpdateInfo()
	{
		if( homeInfo!=null ){
			UpdateUI();
		}
	}
	
	void Start()
	{
		if( rootGameObj!=null )
		{
			// Each item's index is its position in the order these children are found; UpdateUI
			// maps that index to a menu type.
			BootCampCircleItem[] list = rootGameObj.GetComponentsInChildren<BootCampCircleItem>();
			
			int idx = 0;
			foreach( BootCampCircleItem item in list ){
				item.SetIndex( idx );
				item.callbackDrag = this.OnMoveMenu;
				item.callbackPress = this.OnPressMenu;
				item.callbackClick = this.OnClickMenu;
				
				// Appends, so any entries already assigned in the inspector keep the lower
				// indexes.
				itemList.Add( item );
				idx++;
			}
			
			InitializeItem();
		}
	}
	
	/// <summary>
	/// 初期化
	/// </summary>
	void InitializeItem()
	{
		if( rootGameObj!=null )
		{
			for(int i=0; i<itemList.Count; i++)
			{
				// Item 0 sits at 180 degrees, and each later item steps itemAngleOne clockwise at
				// radius itemRange: with 200 and 40, item 1 is at 140 degrees, about (-153.2,
				// 128.6).
				float menuAngle = 180.0f - i * itemAngleOne;
				float angleR = Mathf.PI * menuAngle / 180.0f;
				float itemX = itemRange * Mathf.Cos( angleR );
				float itemY = itemRange * Mathf.Sin( angleR );
				
				BootCampCircleItem item = itemList[ i ];
				item.transform.localPosition = new Vector3( itemX, itemY, 0.0f );
			}
			
			// The starting rotation centres the initial menuIndex; index 1 at 40 degrees per step
			// gives 40 degrees.
			float rotAngle = itemAngleOne * menuIndex;
			UpdateMenuItemRotation( rotAngle );
		}
		
		UpdateUI();
	}
	
	void Update()
	{
		
	}
	
	/// <summary>
	/// 情報更新.
	/// </summary>
	void UpdateUI()
	{
		if( homeInfo==null ){
			return;
		}
		
		for( int i=0; i<itemList.Count; ++i )
		{
			BootCampCircleItem item = itemList[ i ];
			
			// The list position decides the type, so items must be ordered Party, Quest, Mission;
			// index 3 and above fall to default.
			ItemType type = (ItemType)i;
			switch( type )
			{
			case ItemType.Party:
				// 支援装備 または 応援メッセージ受信がある.
				if( homeInfo.HasAssistedInfo() || homeInfo.HasCommentInfo() ){
					item.SetEffectActive( true );
				}else{
					item.SetEffectActive( false );
				}
				break;
			
			case ItemType.Quest:
				item.SetEffectActive( false );
				break;
			
			case ItemType.Mission:
				// ミッション報酬未受取り.
				if( homeInfo.HasNotAcquiredBonusInMission() ){
					item.SetEffectActive( true );
				}else{
					item.SetEffectActive( false );
				}
				break;
			
			default:
				item.SetEffectActive( false );
				break;
			}
		}
	}
	
	/// <summary>
	/// アイテムを回転させる.
	/// </summary>
	/// <param name="angle">Angle.</param>
	void UpdateMenuItemRotation( float angle )
	{
		// Items are counter-rotated by the same angle, so they stay upright while the root turns.
		Quaternion rootRotation = Quaternion.Euler(0f, 0f, angle);
		Quaternion itemRotation = Quaternion.Euler(0f, 0f, -angle);

		this.rootGameObj.transform.localRotation = rootRotation;
		
		// The selected item gets base plus Count, which is above base plus i for every other item.
		int lastDepth = baseItemPanelDepth + itemList.Count;

		for (int i = 0; i < itemList.Count; ++i)
		{
			BootCampCircleItem item = itemList[ i ];
			item.transform.localRotation = itemRotation;

			// Item i owns the range centred on i times itemAngleOne, plus or minus half a step: an
			// angle of 55 with 40 per step falls in 20 to 60, so item 1. Both ends are inclusive,
			// so at exactly 20 items 0 and 1 both match and menuIndex ends at 1.
			float beginAngle = (float)( i * itemAngleOne - itemAngleOne/2.0f );
			float endAngle = (float)( i * itemAngleOne + itemAngleOne/2.0f );
			
			if( beginAngle<=angle && endAngle>=angle ){
				menuIndex = i;
				
				item.SetScale( 1.0f );
				item.SetColliderScale( 0.7f );
				item.SetDepah( lastDepth );
			}else{
				item.SetScale( 0.7f );
				item.SetColliderScale( 1.0f );
				item.SetDepah( baseItemPanelDepth + i );
			}
		}
		
		// The saved angle is where the next drag or tween starts.
		rootAngle = angle; 
		
		if( menuPanel!=null ){
			// The rate is the dial position in item steps, so 60 degrees at 40 per step gives 1.5.
			float rate = rootAngle / itemAngleOne;
			menuPanel.SetPanelViewRate( rate );
		}
	}
	
	/// <summary>
	/// メニューのドラッグ.
	/// </summary>
	void OnMoveMenu( Vector2 delta )
	{
		if( isAutoCenter ){
			// 自動センタリング中だったら止める.
			iTween.Stop( this.gameObject );
			isAutoCenter = false;
		}
		
		// Five units of vertical drag turn one degree, and the sign is flipped: a delta.y of -50
		// adds 10 degrees.
		float dragRate = -delta.y / 5.0f;
		
		float moveAngle = rootAngle + dragRate;
		float beginAngle = 0.0f;
		// The angle is held between the first and last slot centres: 0 to 120 for four items at 40
		// degrees.
		float endAngle = itemAngleOne * ( itemList.Count - 1 );

		if( moveAngle < beginAngle ){
			moveAngle = beginAngle;
		}else if( moveAngle > endAngle ){
			moveAngle = endAngle;
		}
		
		UpdateMenuItemRotation( moveAngle );
	}
	
	void OnPressMenu( bool pressed )
	{
		if( !pressed ){
			// 指を離した→移動.
			iTween.ValueTo( this.gameObject, iTween.Hash( "from", rootAngle, "to", menuIndex * itemAngleOne, "time", 0.1f, "onupdate", "UpdateAutoCenter", "oncomplete", "EndAutoCenter") );
			isAutoCenter = true;
		}else{
			// 指を落とした.
			iTween.Stop( this.gameObject );
			isAutoCenter = false;
		}
	}
	
	/// <summary>
	/// アイテムのクリック.
	/// </summary>
	/// <param name="itemIndex">Item index.</param>
	public void OnClickMenu( int itemIndex )
	{
		// Each item of distance adds 0.15 seconds: moving from index 0 to 3 takes 0.45 seconds.
		float moveTime = Mathf.Abs( menuIndex - itemIndex ) * 0.15f;
		iTween.ValueTo( this.gameObject, iTween.Hash( "from", rootAngle, "to", itemIndex * itemAngleOne, "time", moveTime, "easetype", iTween.EaseType.easeOutQuad, "onupdate", "UpdateAutoCenter", "oncomplete", "EndAutoCenter" ) );
		
		isAutoCenter = true;
	}
	
	/// <summary>
	/// 自動センタリング中の定期更新.
	/// </summary>
	void UpdateAutoCenter( float angle )
	{
		// Each tween step runs through the same rotation path, so menuIndex, scale and depth
		// follow the animation.
		UpdateMenuItemRotation( angle );
	}
	
	/// <summary>
	/// 自動センタリング終了時.
	/// </summary>
	void EndAutoCenter()
	{
		isAutoCenter = false;
	}
}
