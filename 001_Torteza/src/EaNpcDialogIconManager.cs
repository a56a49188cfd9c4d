/*
 * Icon manager for NPC dialog images whose instance loads app images instead of server images. It
 * can start loads for a whole list of info entries up front and later check whether every tracked
 * loader has finished.
 */
using UnityEngine;
using System.Collections.Generic;
using Torteza.Resource.AssetLoader;
using Torteza.Resource;

/// <summary>
/// NPCダイアログのアイコン管理クラス
/// </summary>
public class EaNpcDialogIconManager : EaBaseIconManager  {
	
	public EaNpcDialogIconManager() {
		
	}
	
	static EaNpcDialogIconManager instance = null;
	public static EaNpcDialogIconManager GetInstance() {
		if (instance == null) {
			instance = new EaNpcDialogIconManager();
			instance.LoadImageError();
			instance.isServerImage = false;
		}
		return instance;
	}
	
	//外部読み込みは一回だけ
	public EaNativeIconLoader LoadTextureOne(EaNpcDialogIconInfo info) {

		string path = info.GetPath();
		return LoadTexture(path);
	}
	
	//表示情報一覧分の読み込みを一気に実行（読み込みを事前に開始したいとき向け）
	public void LoadTextureFromInfoList(List<EaNpcDialogIconInfo> infoList) {
		foreach(EaNpcDialogIconInfo info in infoList) {
			LoadTextureOne(info);
		}
	}
	
	//一覧の画像が揃っているか？
	public bool IsDoneAll() {
		
		// Checks every loader in the table, including those not from the latest list; an empty
		// table counts as done.
		foreach (KeyValuePair<string, EaNativeIconLoader> pair in loaderTable) {
			if (!pair.Value.IsDone()) {
				return false;
			}
		}
		
		return true;
	}
}
