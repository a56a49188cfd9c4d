/*
 * Counts a waitTime parameter down with frame time and ends when it reaches zero; a missing, zero
 * or negative value ends it in Start.
 */
using UnityEngine;


/// <summary>
/// 行動終了までの待ち時間調整処理
/// </summary>
public class MatchActionWait : MatchActionBase
{
	// 残り時間
	private float waitTime;

	#region Starts

	public override void Start()
	{
		waitTime = 0.0f;
		if(ContainsParam("waitTime") == true)
			waitTime = GetParamFloat("waitTime");


		// 待ち時間が0の場合はそのまま終了してよし
		if(waitTime <= 0.0f)
			EndAction();
	}

	#endregion


	#region Updates

	public override void Update()
	{
		// 時間が経過したら終了
		waitTime -= Time.deltaTime;
		if(waitTime <= 0.0f)
		{
			EndAction();
		}
	}

	#endregion
}
