/*
 * Drives the quest screen's 2D overlays. Each Play method starts one element and stores Time.time
 * as its start. Update, called once a frame, passes each running element the seconds since its
 * start and hides or destroys it when its time is up. The popup and the floor number are idle
 * while their start time is -1, and the insertion is idle while it is null. The touch icon
 * animates only while shown, and Destroy releases all four elements and nulls their fields.
 */
using UnityEngine;

namespace Torteza.ea.eaGui
{
	/// <summary>
	/// クエスト画面の2D表示（経験値・ゴールドのポップアップ、挿入メッセージ、フロア数、タッチアイコン）
	/// </summary>
	public class QuestUIController
	{
		private const float INSERTION_TIME = 2.0f;		// 挿入メッセージの表示時間
		private const float INSERTION_SCALE = 0.8f;
		private const float POPUP_TIME = 2.0f;			// ポップアップの表示時間（Animate の最後の時刻より長く）
		private const float FLOOR_DISTANCE = 100.0f;	// フロア数をカメラの前のどこに出すか

		private GuiNumQuestPopup popup;
		/// <summary>
		/// -1 means no popup is running, since Update only runs one whose start time is zero or
		/// more.
		/// </summary>
		private float popupStartTime = -1f;

		private GuiNumPopup floorNumber;
		private float floorStartTime = -1f;

		private Insertion insertion;
		private float insertionStartTime = -1f;

		private TouchIcon touchIcon;
		private bool isVisibleTouchIcon = false;

		public QuestUIController()
		{
			popup = new GuiNumQuestPopup();
			floorNumber = new GuiNumPopup(GuiSpriteID.BLUE_BIG_NUM_0, GuiSpriteID.BLUE_SMALL_NUM_0, false, false);
			touchIcon = new TouchIcon();
		}

		/// <summary>
		/// 獲得した経験値・ゴールド（・ポイント）を target の位置に出す
		/// </summary>
		public void PlayPopup(int exp, int gold, int point, int pointType, Vector3 target)
		{
			popup.Play(exp, gold, point, pointType, target);
			popupStartTime = Time.time;
		}

		/// <summary>
		/// 挿入メッセージ（レベルアップ、クエストクリア等）。前のメッセージは消す。
		/// </summary>
		public void PlayInsertion(GuiSpriteID spriteId)
		{
			if (insertion != null)
			{
				insertion.Destroy();
			}
			insertion = new Insertion(spriteId, Transtion.ZoomInOut, INSERTION_SCALE);
			insertion.Play(INSERTION_TIME);
			insertionStartTime = Time.time;
		}

		/// <summary>
		/// フロア数アニメーション表示（画面の中央）
		/// </summary>
		public void PlayAnimationFloorNumber(int floor)
		{
			Camera cam = Camera.main;
			if (cam == null)
			{
				return;
			}
			// The number sits 100 units straight ahead of the main camera. With no main camera,
			// nothing is shown and no timer starts.
			Vector3 target = cam.transform.position + cam.transform.forward * FLOOR_DISTANCE;
			floorNumber.Play(floor, 0, target);
			floorStartTime = Time.time;
		}

		public void SetVisibleTouchIcon(bool visible)
		{
			isVisibleTouchIcon = visible;
			touchIcon.setDispFlag(visible);
		}

		/// <summary>
		/// 毎フレームの更新
		/// </summary>
		public void Update()
		{
			if (popupStartTime >= 0f)
			{
				popup.Animate(Time.time - popupStartTime);
				// A popup started at 10.0 s is animated up to 12.0 s, then hidden and marked idle.
				if (Time.time - popupStartTime >= POPUP_TIME)
				{
					popup.SetDispFlag(0, false);
					popupStartTime = -1f;
				}
			}

			if (floorStartTime >= 0f)
			{
				floorNumber.Animate(Time.time - floorStartTime);
				if (Time.time - floorStartTime >= POPUP_TIME)
				{
					floorNumber.SetDispFlag(0, false);
					floorStartTime = -1f;
				}
			}

			if (insertion != null)
			{
				// The insertion is timed by its own Animate, which got INSERTION_TIME at Play.
				// When Animate returns false, the insertion is destroyed.
				if (!insertion.Animate(Time.time - insertionStartTime))
				{
					insertion.Destroy();
					insertion = null;
				}
			}

			if (isVisibleTouchIcon)
			{
				touchIcon.Animate();
			}
		}

		public void Destroy()
		{
			if (popup != null)
			{
				popup.Destroy();
				popup = null;
			}
			if (floorNumber != null)
			{
				floorNumber.Destroy();
				floorNumber = null;
			}
			if (insertion != null)
			{
				insertion.Destroy();
				insertion = null;
			}
			if (touchIcon != null)
			{
				touchIcon.Destroy();
				touchIcon = null;
			}
		}
	}
}
