/*
 * Cross-fades a row of menu panels from one continuous position value. Start activates each panel,
 * gives panel i the range i−0.5 to i+0.5 centred on i, and then shows position 1. SetPanelViewRate
 * gives each panel an alpha that rises linearly to 1 at its centre and falls to 0 at both edges.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Flickメニューのルート
/// </summary>
public class BaseHomeFlickMenuRoot : MonoBehaviour {

	public class RangeParam{
		public float min;
		public float center;
		public float max;
	}

	// Panel情報
	public List<BaseHomeFlickMenuPanel> menuPanelList = new List<BaseHomeFlickMenuPanel>();

	// メニューを振り分ける範囲情報
	public List<RangeParam> menuRangeList = new List<RangeParam>();

	// Use this for initialization
	void Start () {
		Initilize();
	}
	
	/// <summary>
	/// 初期化
	/// </summary>
	protected virtual void Initilize()
	{
		// それぞれの配置範囲を設定
		int _index = 0;

		foreach(BaseHomeFlickMenuPanel _panel in this.menuPanelList)
		{
			// 有効化
			_panel.gameObject.SetActive(true);

			// 範囲設定
			RangeParam _range = new RangeParam();
			_range.min = _index - 0.5f;
			_range.center = _index;
			_range.max = _index + 0.5f;
			this.menuRangeList.Add(_range);
			
			_index ++;
		}

		// 表示情報の適用
		this.SetPanelViewRate(1);
	}
	
	// Update is called once per frame
	void Update () {

	}

	/// <summary>
	/// ビューを分割された位置情報から更新
	/// </summary>
	public void SetPanelViewRate(float rate)
	{
		// Loops over the ranges and reads panels by the same index, so both lists must line up.
		for(int i = 0; i < this.menuRangeList.Count; i++)
		{
			// 範囲情報とパネルを取得
			BaseHomeFlickMenuPanel _panel = this.menuPanelList[i];
			RangeParam _range = this.menuRangeList[i];

			float _rangeMinLength = _range.center - _range.min;
			float _rangeMaxLength = _range.max - _range.center;

			float _setAlpha = 0;
			// Example: rate 1.25 falls in panel 1's upper half, giving alpha 1 − 0.25/0.5 = 0.5,
			// while every other panel gets 0. At a boundary such as 1.5, both neighbours get 0.
			if(rate >= _range.min && rate <= _range.center)
			{
				_setAlpha = (rate - _range.min) / _rangeMinLength;
			}
			else if(rate >= _range.center && rate <= _range.max)
			{
				_setAlpha = 1 - ((rate - _range.center) / _rangeMaxLength);
			}

			_panel.SetPanelAlpha(_setAlpha);
		}
	}
}
