/*
 * Shows a popup list of sort options for the avatar parts box, reports which row the player taps,
 * and hides itself after a close animation. Awake clones a template label into a fixed pool. Open
 * places rows from per-tab position and name tables. OnSelected forwards the tapped row index and
 * starts closing. Update polls the animation component and runs the pending end callback once the
 * named clip stops.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 着せ替えボックス ソート ウィンドウ です.
/// </summary>
public class EaAvatarPartsBoxSortWindow : MonoBehaviour
{
	private const string ANIME_NAME_OPEN = "avatar_box_sort_window_open";
	private const string ANIME_NAME_CLOSE = "avatar_box_sort_window_close";
	private const float LABEL_POSITION_X = -60f;
	
	public UILabel selectedLabel;
	public UISprite bgSprite;
	public string bgSpriteBaseName = "sort_bg";
	public GameObject labelParentGameObj;
	public UILabel baseLabel;
	public UILabel[] labels;
	
	private string playingAnimeName = string.Empty;
	
	private Action<int> callbackSelected;
	private Action callbackEndAnime;
	
	
	private void Awake()
	{
		CreateLabels();
		
		// 選択名の初期化
		if (selectedLabel != null)
		{
			List<string> names = EaAvatarBaseUtility.GetSortTabNameList(EaAvatarBaseUtility.SortTabType.Clothes);
			selectedLabel.text = names[0];
		}
	}

	private void Start()
	{
		gameObject.SetActive(false);
	}
	
	private void CreateLabels()
	{
		// Fixed pool of six labels; Open shows only as many rows as the tab's position table
		// lists, so a seventh row would never appear.
		int createCount = 6;
		labels = new UILabel[createCount];
		for (int i = 0; i < labels.Length; i++)
		{
			GameObject createObject = (GameObject)Instantiate(baseLabel.gameObject);
			createObject.transform.parent = labelParentGameObj.transform;
            // Changing the parent can change local scale, so it is reset to one.
            createObject.transform.localScale = Vector3.one;
			labels[i] = createObject.GetComponent<UILabel>();
			createObject.SetActive(false);
		}
		
		// The template is destroyed after cloning, so CreateLabels can only succeed once.
		Destroy(baseLabel.gameObject);
		baseLabel = null;
	}
		
	public void SetCallbackSelected(Action<int> callback)
	{
		callbackSelected = callback;
	}
	
	public void Open(EaAvatarBaseUtility.SortTabType sortTabType)
	{
		gameObject.SetActive(true);
		PlayAnimation(ANIME_NAME_OPEN);
		
		List<float> posYList = EaAvatarPartsBoxUtility.SortLabelPosYTable[sortTabType];
		List<string> names = EaAvatarBaseUtility.GetSortTabNameList(sortTabType);
		
		// 背景スプライト
		if (bgSprite != null)
		{
			// For example, three rows with the default base name selects "sort_bg_3line"; the next
			// line then resizes it to that atlas sprite's own size.
			bgSprite.spriteName = bgSpriteBaseName + "_" + posYList.Count + "line";
			bgSprite.SetDimensions(bgSprite.GetAtlasSprite().width, bgSprite.GetAtlasSprite().height);
		}
		
		for (int i = 0; i < labels.Length; i++)
		{
			UILabel label = labels[i];
			if (label != null)
			{
				if (i < posYList.Count)
				{
					float posY = posYList[i];
					
					label.gameObject.SetActive(true);
					label.transform.localPosition = new Vector3(LABEL_POSITION_X, posY);

					// A row with a position but no name is still shown and keeps its previous
					// text.
					if (i < names.Count)
					{
						label.text = names[i];
					}
				}
				else
				{
					label.gameObject.SetActive(false);
				}
			}
		}
	}
	
	public void Close(bool isImmediate = false)
	{
		if (isImmediate)
		{
			// Drops the pending end callback, so OnEndCloseAnimation is skipped and the window is
			// hidden here instead.
			animation.Stop();
			callbackEndAnime = null;
			playingAnimeName = string.Empty;
			gameObject.SetActive(false);
		}
		else
		{			
			// A normal close request is ignored while any clip, including the open clip, is still
			// tracked.
			if (!IsPlayingAnimation())
			{
				PlayAnimation(ANIME_NAME_CLOSE, OnEndCloseAnimation);
			}
		}
	}
	
	public bool IsOpened()
	{
		if (gameObject.activeSelf)
		{
			return true;
		}
		
		return false;
	}
	
	public void OnClose()
	{
		Close();
	}

	public void OnSelected()
	{
		// The label's index in the pool is also its index in the tab's name list, which is what
		// the callback receives.
		GameObject obj = UIEventTrigger.current.gameObject;
		

		for (int i = 0; i < labels.Length; i++)
		{
			if (obj == labels[i].gameObject)
			{
				if (selectedLabel != null)
				{
					selectedLabel.text = labels[i].text;
				}
				
				if (callbackSelected != null)
				{
					callbackSelected(i);
				}

				Close();
				break;
			}
		}
	}

	private void OnEndCloseAnimation()
	{
		gameObject.SetActive(false);
	}

	private void PlayAnimation(string name, Action callbackEnd = null)
	{
		playingAnimeName = name;
		callbackEndAnime = callbackEnd;
		animation.Play(playingAnimeName);
	}
	
	private bool IsPlayingAnimation()
	{
		// An empty name means idle; PlayAnimation sets it and Update clears it once the clip ends.
		return !string.IsNullOrEmpty(playingAnimeName);
	}
	
	void Update()
	{
		if (IsPlayingAnimation())
		{
			if(!animation.IsPlaying(playingAnimeName))
			{
				if (callbackEndAnime != null)
				{
					callbackEndAnime();
					callbackEndAnime = null;
				} 
				
				playingAnimeName = string.Empty;
			}
		}
	}
}
