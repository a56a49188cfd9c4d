/*
 * Shows a pop-up list of sort choices for one tab and reports which choice was picked. Awake
 * clones the template label into six slots and then destroys the template. Open places and names
 * as many slots as the tab's Y-position table has entries, and hides the rest. Opening and closing
 * play named animation clips, and Update polls each frame until the tracked clip stops, then runs
 * the stored end callback; for a normal close, that callback deactivates the object. Picking a
 * label copies its text into selectedLabel, passes its slot index to the selection callback, and
 * starts the close.
 */
using UnityEngine;
using System.Collections.Generic;

public class EaAvatarEquipSortWindow : MonoBehaviour
{
	/// <summary>
	/// 選択されているラベル
	/// </summary>
	public UILabel selectedLabel;

	public UISprite bgSprite;
	public GameObject labelParentGameObj;
	public UILabel baseLabel;
	public UILabel[] labels;

	public string bgSpriteBaseName = "sort_bg";

	private const string ANIME_NAME_OPEN = "avatar_equip_sort_window_open";
	private const string ANIME_NAME_CLOSE = "avatar_equip_sort_window_close";
	/// <summary>
	/// Empty means no clip is being tracked; IsPlayingAnimation and Update both depend on this
	/// value.
	/// </summary>
	private string playingAnimeName = string.Empty;

	private const float LABEL_POSITION_X = -60f;

	/// <summary>
	///  コールバック
	/// </summary>
	System.Action<int> callbackSelected;
	System.Action callbackEndAnime;

	void Awake()
	{
		this.CreateLabels();
	}

	// Use this for initialization
	void Start () {
		ChangeDefaultSortType(EaAvatarBaseUtility.SortTabType.Face);
		this.gameObject.SetActive(false);
	}

	/// <summary>
	/// ラベルを作成する
	/// </summary>
	private void CreateLabels()
	{
		// Six slots are fixed here; Open shows only as many as the tab's position list holds, e.g.
		// five for Clothes, three for Weapon and two for Face.
		int count = 6;
		labels = new UILabel[count];
		for(int i=0; i<labels.Length; i++)
		{
			GameObject labelGameObj = (GameObject)GameObject.Instantiate(baseLabel.gameObject);
			labelGameObj.transform.parent = labelParentGameObj.transform;
			labelGameObj.transform.localScale = Vector3.one;

			labels[i] = labelGameObj.GetComponent<UILabel>();
			labelGameObj.SetActive(false);
		}
		// The template is destroyed after cloning, so this must run exactly once and before
		// anything else reads baseLabel.
		Destroy(baseLabel.gameObject);
		baseLabel = null;
	}

	//
	// 外部から呼ばれるメソッド.
	//

	/// <summary>
	/// 選ばれた時に呼ばれる関数を設定する
	/// </summary>
	/// <param name="callback">呼び出し関数</param>
	public void SetCallbackSelected(System.Action<int> callback)
	{
		this.callbackSelected = callback;
	}

	/// <summary>
	/// デフォルトのソートタイプを設定
	/// </summary>
	/// <param name="tabType"></param>
	public void ChangeDefaultSortType(EaAvatarBaseUtility.SortTabType tabType)
	{
		if(this.selectedLabel != null)
		{
			// Entry 0 of the tab's sort list becomes the default, setting both the shared
			// AvatarEquipData.SortCategory and the shown text; when selectedLabel is unset,
			// neither is changed.
			AvatarEquipData.SortCategory = EaAvatarBaseUtility.GetSortCategory( tabType, 0);
			this.selectedLabel.text = EaAvatarBaseUtility.GetSortTabNameList( tabType )[0];
		}
	}

	/// <summary>
	/// タブタイプ毎に、ソートウィンドウを開く
	/// </summary>
	/// <param name="sortTabType">ソートタブのタイプ</param>
	public void Open( EaAvatarBaseUtility.SortTabType sortTabType )
	{
		this.gameObject.SetActive(true);
		PlayAnimation(ANIME_NAME_OPEN);

		if(this.bgSprite != null)
		{
			// The sprite name is built from the tab's enum integer, e.g. a tab valued 2 gives
			// "sort_bg_2line"; SetDimensions then resizes the sprite to that atlas sprite's native
			// size.
			this.bgSprite.spriteName = bgSpriteBaseName + "_" + (int)sortTabType + "line";
			this.bgSprite.SetDimensions( this.bgSprite.GetAtlasSprite().width, this.bgSprite.GetAtlasSprite().height );
		}

		List<float> posList = EaAvatarEquipUtility.SortLabelPosYTable[sortTabType];
		List<string> labelNameList = EaAvatarBaseUtility.GetSortTabNameList( sortTabType );
		for(int index=0; index<this.labels.Length; index++)
		{
			UILabel label = this.labels[index];
			if(label != null)
			{
				if(index < posList.Count)
				{
					float posY = posList[index];
					label.gameObject.SetActive(true);
					label.transform.localPosition = new Vector3( LABEL_POSITION_X, posY, 0f );

					// A slot that has a position but no name keeps whatever text it had before.
					if(index < labelNameList.Count)
					{
						label.text = labelNameList[index];
					}
				}
				else
				{
					label.gameObject.SetActive(false);
				}
			}
		}
	}

	/// <summary>
	/// ウィンドウを閉じる
	/// </summary>
	/// <param name="isImmediate">即時削除するならtrue、ただのGameObject.SetActiveするならfalse</param>
	public void Close(bool isImmediate=false)
	{
		if(isImmediate)
		{
			// An immediate close drops the pending callback and clears the tracked name, so Update
			// cannot fire an old end callback later.
			base.animation.Stop();
			this.callbackEndAnime = null;
			playingAnimeName = string.Empty;

			this.gameObject.SetActive(false);
		}
		else
		{
			// A normal close is ignored while any tracked clip, including the open clip, is still
			// playing.
			if(IsPlayingAnimation() == false)
			{
				PlayAnimation( ANIME_NAME_CLOSE, OnEndCloseAnimation );
			}
		}
	}

	/// <summary>
	/// ウィンドウが開いているならtrue
	/// </summary>
	/// <returns></returns>
	public bool IsOpened()
	{
		if(this.gameObject.activeSelf)
		{
			return true;
		}
		return false;
	}

	//
	// UI向け functions
	//
	/// <summary>
	/// Closeボタンが押された時に呼ばれる
	/// </summary>
	public void OnClose()
	{
		Close();
	}

	/// <summary>
	/// ラベルがセレクトされた時、呼ばれる
	/// </summary>
	public void OnSelected()
	{
		GameObject selectedObj = UIEventTrigger.current.gameObject;
		for(int i=0; i<this.labels.Length; i++)
		{
			if( selectedObj == this.labels[i].gameObject )
			{
				if(this.selectedLabel != null)
				{
					this.selectedLabel.text = this.labels[i].text;
				}

				if(this.callbackSelected != null)
				{
					// The index passed is the slot in labels, which follows the order of the tab's
					// name list set in Open.
					this.callbackSelected(i);
				}

				this.Close();
				break;
			}
		}
	}

	//
	// internal methods.
	//

	void OnEndCloseAnimation()
	{
		this.gameObject.SetActive(false);
	}

	/// <summary>
	/// アニメーション再生
	/// </summary>
	/// <param name="name">再生するアニメ名</param>
	/// <param name="callbackEnd">終了時のコールバック</param>
	void PlayAnimation(string name, System.Action callbackEnd=null)
	{
		playingAnimeName = name;
		this.callbackEndAnime = callbackEnd;

		base.animation.Play( playingAnimeName );
	}

	bool IsPlayingAnimation()
	{
		return !string.IsNullOrEmpty(playingAnimeName);
	}

	/// <summary>
	/// When the tracked clip has stopped, this runs the end callback and clears it, then clears the
	/// name so the end is handled only once.
	/// </summary>
	void Update()
	{
		// per Frame animation check.
		if( IsPlayingAnimation() && base.animation.IsPlaying(playingAnimeName) == false)
		{
			if(this.callbackEndAnime != null)
			{
				this.callbackEndAnime();
				this.callbackEndAnime = null;
			}

			playingAnimeName = string.Empty;		
		}
	}
}
