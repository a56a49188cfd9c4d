/*
 * Holds one event pet entry read from a dictionary, with defaults for missing keys. It
 * interpolates the pet's scale across its level band.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Torteza;

/// <summary>
/// イベントペットのデータ.<br />
/// イベントマスタ経由で受け取ったデータを保管する。受け取ったデータの型はDictionary型.<br />
/// 個別ペットの設定へアクセスして、ペットモデルIDなどを取得する。<br />
/// </summary>
public class EventPetInfo{
	const int DEFAULT_LEVEL_RANGE = 10;

	public int Index;
	public int LevelFrom;
	public int LevelTo;
	public int ModelId;
	public int Color;
	public float Scale;
	public float ScaleMax;

	//遷移先のURL
	public string Url;

	public EventPetInfo(IDictionary data, int index){
		Index = index;
		LevelFrom = JsonAccessor.TryGetValueJ(data, "levelFrom", 0);
		LevelTo = JsonAccessor.TryGetValueJ(data, "levelTo", 0);
		
		ModelId = JsonAccessor.TryGetValueJ(data, "modelId", 7023);//入手先不明のペットを既定値にしておく
		Color = JsonAccessor.TryGetValueJ(data, "colorId", 1);

		Scale = JsonAccessor.TryGetValueJ(data, "scale", 3.0f);
		ScaleMax = JsonAccessor.TryGetValueJ(data, "scaleMax", Scale);//	存在しなかったらScaleを取得する
		
		Url = JsonAccessor.TryGetValueJ(data, "url", string.Empty);
		
		// If either level bound is missing, the band comes from the index. Example: index 0 gives
		// levels 1 to 9, and index 3 gives 30 to 39.
		if(LevelFrom == 0 || LevelTo == 0) {
			if(Index <= 0) {
				LevelFrom = 1;
				LevelTo = 9;
			}
			else {
				LevelFrom = Index * DEFAULT_LEVEL_RANGE;
				LevelTo = LevelFrom + 9;
			}
		}
	}
	
	//現在のスケール値を取得する
	public float GetScaleByLevel(int level) {
		float sub = ScaleMax - Scale;
		
		if(level == LevelFrom) {
			return Scale;
		}
		else if(level == LevelTo) {
			return ScaleMax;
		}
		// Linear interpolation, and levels outside the band follow the same line. Example: Scale
		// 3, ScaleMax 5, levels 10 to 19 and level 13 give 3 + (2/9)*3, about 3.67.
		float per = sub / (LevelTo - LevelFrom);
		float addScale = (level - LevelFrom);
		return Scale + (per * addScale);
	}
}
