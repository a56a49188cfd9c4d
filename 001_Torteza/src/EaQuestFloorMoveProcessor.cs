/*
 * Plays the floor change as a lazily created singleton driven by elapsed time. Initialize stores
 * the start time and the player's start position and puts the circle there, and each Update
 * compares Time.time against the phase limits of 0.5, 1.5 and 2.0 seconds. Update drops its player
 * and circle references on finishing, so Initialize has to run again before the next move.
 */
using UnityEngine;
using Torteza.ea;

/// <summary>
/// 塔イベント: フロア移動の演出。プレイヤーの足元に魔法陣を出し、プレイヤーが上に消えて次のフロアへ。
/// Update が true を返したら終了（呼び出し側が次のフロアを要求する）。
/// </summary>
public class EaQuestFloorMoveProcessor
{
	private const float CIRCLE_TIME = 0.5f;		// 魔法陣が出てから浮き始めるまで
	private const float RISE_TIME = 1.0f;		// 浮き上がる時間
	private const float RISE_HEIGHT = 80.0f;	// 浮き上がる高さ
	private const float END_WAIT_TIME = 0.5f;	// 消えてから終わるまで

	private static EaQuestFloorMoveProcessor instance = null;

	private MonsterObject magicCircle;
	private CharObject player;
	private Vector3 playerStartPos;
	private float startTime;
	private bool isPlayerHidden;

	public static EaQuestFloorMoveProcessor GetInstance()
	{
		if (instance == null)
		{
			instance = new EaQuestFloorMoveProcessor();
		}
		return instance;
	}

	public void Initialize(SceneEventQuest scene)
	{
		magicCircle = scene.GetMagicCircleObject();
		player = GameVariables.GetPlayerObjectAt(0);
		startTime = Time.time;
		isPlayerHidden = false;

		if (player != null && player.obj != null)
		{
			playerStartPos = player.transform.position;
			player.PlayJump(0.1f);
			if (magicCircle != null && magicCircle.obj != null)
			{
				magicCircle.obj.transform.position = playerStartPos;
				magicCircle.SetVisible(true);
				magicCircle.PlayIdling(0f);
			}
		}
		CntlAudio.GetInstance().playSe(CntlAudio.SE_ID.RAIDGATE_ON);
	}

	/// <summary>
	/// 移動の処理。終わったら true。
	/// </summary>
	public bool Update()
	{
		float t = Time.time - startTime;
		bool hasPlayer = (player != null && player.obj != null);

		if (t < CIRCLE_TIME)
		{
			return false;
		}
		if (t < CIRCLE_TIME + RISE_TIME)
		{
			if (hasPlayer)
			{
				Vector3 pos = playerStartPos;
				// Rises linearly from the start height: at t = 1.0 the player is 80 * (1.0 - 0.5)
				// / 1.0 = 40 above it.
				pos.y += RISE_HEIGHT * (t - CIRCLE_TIME) / RISE_TIME;
				player.transform.position = pos;
			}
			return false;
		}
		// The flag makes the hide step run only on the first Update past 1.5 s, however many
		// frames follow.
		if (!isPlayerHidden)
		{
			// 上に消えたら元の位置に戻しておく（次のフロアは同じ位置から）
			if (hasPlayer)
			{
				player.SetVisible(false);
				player.transform.position = playerStartPos;
			}
			if (magicCircle != null)
			{
				magicCircle.SetVisible(false);
			}
			isPlayerHidden = true;
		}
		if (t < CIRCLE_TIME + RISE_TIME + END_WAIT_TIME)
		{
			return false;
		}

		if (hasPlayer)
		{
			player.SetVisible(true);
			player.PlayIdling(0f);
		}
		magicCircle = null;
		player = null;
		return true;
	}
}
