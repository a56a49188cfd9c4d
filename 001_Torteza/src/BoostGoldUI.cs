/*
 * Shows the player's gold and, with a base item selected, the gold after boosting or evolving by
 * screen mode, red when negative and yellow otherwise.
 */
using UnityEngine;

public class BoostGoldUI : MonoBehaviour
{
	// UI
	public UILabel currentNumber;
	public UILabel arrow;
	public UILabel resultNumber;


	// 更新
	public void UpdateNumber()
	{
		var boostData = BoostPlayerItemData.GetInstance();
		
		// カレント
		currentNumber.text = string.Format( "{0:#,0}", boostData.gold );
		
		// リザルト
		if( boostData.baseItemInfo != null ){
			arrow.gameObject.SetActive( true );
			resultNumber.gameObject.SetActive( true );
			
			long resultGoldNum = 0;
			if( boostData.GetViewMode() == BoostMainUI.ViewMode.BuildUp ){
				resultGoldNum = boostData.GetResultBoostGold();
			}else{
				resultGoldNum = boostData.GetResultEvolutionGold();
			}
			resultNumber.text = string.Format( "{0:#,0}", resultGoldNum );
			
			if( resultGoldNum < 0 ){
				resultNumber.color = Color.red;
			}else{
				resultNumber.color = Color.yellow;
			}
		}else{
			arrow.gameObject.SetActive( false );
			resultNumber.gameObject.SetActive( false );
		}
	}
}
