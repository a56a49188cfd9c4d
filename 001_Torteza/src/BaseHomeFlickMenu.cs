/*
 * Vertical flick menu. On Start it gathers every BaseHomeFlickMenuItem under rootGameObj, numbers
 * them from 0 and routes their drag, press and click callbacks back here. One scroll offset,
 * currentPositionY, drives the whole layout. Dragging moves it within minPositionY..maxPositionY,
 * while a release or a click tweens it with iTween to an item's snapped position. Each change
 * re-runs UpdateItemTransform, which selects the item nearest zero and scales and shifts the
 * others. Subclasses hook in through UpdateInfo, UpdateUI and OnChangeMenu.
 */
using UnityEngine;
using System.Collections.Generic;

public class BaseHomeFlickMenu : MonoBehaviour {

	protected const string SPRITE_NAME_ASSISTED = "revomenu_party_help";
	protected const string SPRITE_NAME_COMMENT = "revomenu_party_help2";
	protected const string SPRITE_NAME_MISSION_BONUS = "revomenu_mission_help";
	
	public BaseHomeFlickMenuRoot menuPanel;

	public GameObject rootGameObj;    //< 親から送ってもらう.
	protected float rootAngle;
	protected bool isAutoCenter;

	protected BootCampHomeInfo lg;

	public float minPositionY;
	public float maxPositionY;
	public float currentPositionY;

	public int baseItemWidth = 100;
	public int baseItemHeight = 100;
	public float diffHeightOfScale = 200f;
	public float moveDeltaScale = 1f;

	public int baseItemPanelDepth = 15;

	public int initMenuIndex = 1;

	protected List<BaseHomeFlickMenuItem> itemList = new List<BaseHomeFlickMenuItem>();

	// 現在選択されてるメニューIndex.
	protected int menuIndex = 1;
	
	// 選択されていないメニューの大きさ補正.
	protected float notSelectedScale = 0.7f;
	
	/// <summary>
	/// Toggles this object and the linked panel together, and runs UpdateUI only when showing, so
	/// content is refreshed each time the menu reappears.
	/// </summary>
	public void SetVisible(bool _visible)
	{
		base.gameObject.SetActive(_visible);

		if(this.menuPanel != null)
		{
			this.menuPanel.gameObject.SetActive(_visible);
		}

		// 表示する場合はUIを最新に更新しておく
		if(_visible == true)
		{
			this.UpdateUI();
		}
	}

	public virtual void UpdateInfo()
	{
	}

	void Start()
	{
		if(this.rootGameObj != null)
		{
			// このメニュー以下の子要素となっているBaseHomeFlickMenuItemの一覧を取得
			BaseHomeFlickMenuItem[] items = rootGameObj.GetComponentsInChildren<BaseHomeFlickMenuItem>();

			// Indexを設定(左から0オリジンで割り当てる)
			int count = 0;
			// itemList keeps the order that GetComponentsInChildren returns, so an item's index is
			// also its position in the layout loop.
			foreach(var item in items)
			{
				item.SetIndex(count);
				item.callbackDrag = this.OnMoveMenu;
				item.callbackPress = this.OnPressMenu;
				item.callbackClick = this.OnClickMenu;

				itemList.Add(item);
				++count;
			}

			// 初期化.
			this.InitializeItem();
		}
	}

	// メニュー初期化.
	private void InitializeItem()
	{
		// 初期化.
		if(this.rootGameObj != null)
		{
			// 中央の項目を初期値に設定.
			this.menuIndex = this.initMenuIndex;

			// 上端と下端を設定
			this.maxPositionY = 0f;
			// The scroll range runs from the last item's snapped position up to 0, which is the
			// first item's. With 5 items, height 100 and scale 0.7 that is -280 to 0.
			this.minPositionY = GetItemMinPositionY();

			// 追加したアイテムの、タテ方向の面積分をずらす.
			this.currentPositionY = this.GetSelectedItemPositionY();

			// 中心のメニュー待機状態.
			this.UpdateItemTransform(true);
		}

		// 初期表示かつ、多言語最新化のタイミングでUIの更新をしておく
		this.UpdateUI();
	}

	void Update()
	{
	}

	// すべてのアイテム要素の位置、大きさ、回転角度更新.
	protected virtual void UpdateItemTransform(bool isPlaySound=true)
	{
		// 初期化処理.
		float resultPositionY = currentPositionY;
		// resultPositionY is a running Y that advances by each laid-out item's height. newIndex
		// stays -1 until an item lands in the centre band; if none does, menuIndex keeps its old
		// value.
		int oldIndex = this.menuIndex;
		int newIndex = -1;

		// 各要素の配置補正をするループ.
		for(int i = 0; i < itemList.Count; i++)
		{
			// 選択要素のチェック.
			if(newIndex < 0 && resultPositionY >= -this.baseItemHeight/2 && resultPositionY < this.baseItemHeight/2)
			{
				// The first item whose running Y lies in [-h/2, h/2) is selected, using integer
				// h/2. Example with height 100, scale 0.7 and offset -70: item 0 sits at -70
				// (outside), Y becomes 0, item 1 is selected at 0, and the next item starts at
				// 100.
				newIndex = i;
				this.menuIndex = newIndex;
			}

			BaseHomeFlickMenuItem item = itemList[i];
			Vector3 vect3 = Vector3.zero;

			float itemScale = 1f;
			float itemHeight = this.baseItemHeight;

			// スケール補正
			if(i == newIndex)
			{
				vect3.x = 0f;
				vect3.y = resultPositionY;

				itemScale = 1f;

				// 補正済座標値の更新.
				resultPositionY += itemHeight;

				item.SetSelected(true);
			}
			else
			{
				itemScale = this.notSelectedScale;

				// Unselected items shift right by width*(1-s), where
				// s=(diffHeightOfScale-|y|)/diffHeightOfScale. At y=-70 with 200 and width 100,
				// s=0.65 and x=35.
				float currentScale = GetItemScaleByPositionY(resultPositionY);
				vect3.x = this.baseItemWidth - (this.baseItemWidth * currentScale);
				vect3.y = resultPositionY;
				
				// 補正済座標値の更新.
				resultPositionY += itemHeight * itemScale;

				item.SetSelected(false);
			}

			item.transform.localPosition = vect3;
			item.transform.localScale = new Vector3(itemScale, itemScale, 1f);
		}
		
		if(this.menuPanel != null)
		{
			this.menuPanel.SetPanelViewRate(this.menuIndex);
		}
			
		// OnChangeMenu and the sound fire only when the selection actually changed; auto-centering
		// passes false to stay silent.
		if(oldIndex != this.menuIndex)
		{
			this.OnChangeMenu(oldIndex, this.menuIndex);

			if(isPlaySound == true)
			{
				CntlAudio.GetInstance().PlaySeBasicOn();
			}
		}
	}
	
	// 各メニューモーダル、更新用UIを更新.
	protected virtual void UpdateUI()
	{
	}

	protected virtual void OnChangeMenu(int oldIndex, int newIndex)
	{
	}

	// 画面Y座標による表示スケール計算.
	protected float GetItemScaleByPositionY(float y)
	{
		float result = (diffHeightOfScale - Mathf.Abs(y)) / diffHeightOfScale;
		return result;
	}

	/// <summary>
	/// Yields diffIndex*baseItemHeight, because the loop's scale is always 1: -3 gives -300 and 0
	/// gives 0.
	/// </summary>
	protected float GetItemHeightByDiffIndex(int diffIndex)
	{
		float result = 0f;
		
		if(diffIndex == 0)
		{
			return result;
		}
		
		float diffHeight = this.baseItemHeight;
		float scale = 1f;
		
		if(diffIndex < 0)
		{
			diffHeight *= -1f;
		}
		
		result = diffHeight;
		
		// 差分加算
		int loopCount = Mathf.Abs(diffIndex);
		for(int i = 1; i < loopCount; i++)
		{
			scale = 1f;
			diffHeight *= scale;
			
			result += diffHeight;
		}
		return result;
	}

	protected float GetItemMinPositionY()
	{
		float result = GetItemPositionYAt(this.itemList.Count-1);
		return result;
	}

	// 現在の表示アイテム位置関係を元に、選択されているアイテムの位置を取得する.
	protected float GetSelectedItemPositionY()
	{
		// Snapped offset for menuIndex, counting each earlier item as height*notSelectedScale.
		// Index 2 with height 100 gives -140, which lays that item out at Y 0.
		return this.menuIndex * ((-this.baseItemHeight) * this.notSelectedScale);
	}

	// 各アイテムを配置するベーステーブルの位置から、指定アイテムの配置位置を取得する.
	protected float GetItemPositionYAt(int index)
	{
		return index * ((-this.baseItemHeight) * this.notSelectedScale);
	}

	// メニュー回転更新
	private void UpdateMenuItemRotation(float angle)
	{
	}
	
	// イベント定義部分
	
	// メニュー移動時の動作.
	private void OnMoveMenu(Vector2 delta)
	{
		// オートセンタリングを停止.
		if(this.isAutoCenter == true)
		{
			// A drag cancels any running snap tween so the two don't both write currentPositionY.
			iTween.Stop(this.gameObject);
			this.isAutoCenter = false;
		}
		
		// 各アイテムを配置するY座標の変更.
		this.currentPositionY += (delta.y * moveDeltaScale);
		
		// 最大最小の最終補正.
		if(this.currentPositionY < this.minPositionY)
		{
			this.currentPositionY = this.minPositionY;
		}
		else if(this.currentPositionY > this.maxPositionY)
		{
			this.currentPositionY = this.maxPositionY;
		}
		
		// タテ方向の配置更新.
		this.UpdateItemTransform();
	}
	
	// メニューを押したときの動作.
	private void OnPressMenu(bool pressed)
	{
		if(pressed == false)
		{
			// On release the menu snaps to menuIndex over 0.1 s. iTween calls UpdateAutoCenter and
			// EndAutoCenter by name on this GameObject.
			float from = this.currentPositionY;
			float to = this.GetSelectedItemPositionY();
			
			iTween.ValueTo(this.gameObject, iTween.Hash("from", from, "to", to, "time", 0.1f, "onupdate", "UpdateAutoCenter", "oncomplete", "EndAutoCenter"));
			this.isAutoCenter = true;
		}
		else
		{
			iTween.Stop(this.gameObject);
			this.isAutoCenter = false;
		}
	}
	
	// メニューをクリックしたときの動作.
	public void OnClickMenu(int itemIndex)
	{
		// Tween time is 0.15 s per item of distance, so going from 1 to 4 takes 0.45 s.
		float speed = Mathf.Abs((this.menuIndex - itemIndex) * 0.15f);
		float from = this.currentPositionY;
		float to = this.GetItemPositionYAt(itemIndex);
		
		iTween.ValueTo(this.gameObject, iTween.Hash("from", from, "to", to, "time", speed, "easetype", iTween.EaseType.easeOutQuad, "onupdate", "UpdateAutoCenter", "oncomplete", "EndAutoCenter"));
		
		CntlAudio.GetInstance().PlaySeBasicOn();
		
		// オートセンタリングを開始.
		this.isAutoCenter = true;
	}
	
	private void UpdateAutoCenter(float posY)
	{
		this.currentPositionY = posY;
		
		this.UpdateItemTransform(false);
	}

	private void EndAutoCenter()
	{
		// OnMoveMenu reads this flag to decide whether a tween needs stopping.
		this.isAutoCenter = false;
	}

}
