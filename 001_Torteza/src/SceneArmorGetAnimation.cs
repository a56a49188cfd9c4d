using UnityEngine;
using Gui;
using Torteza;
using Torteza.ea;
using Torteza.Scene;

/// <summary>
/// "New cloth obtained" cut-scene (appcommand state=newclothanimation). The player's avatar, or
/// without avatars the model of the job, cloth and gender given, plays ArmorGet on the stage model
/// 6003 while the main camera plays camera/anim/cam_new_cloth. Three seconds before the clip ends
/// the new cloth layout opens (19, 20 in the tutorial); its links leave the scene.
/// </summary>
public class SceneArmorGetAnimation : SceneEaBase
{
	private enum Modes
	{
		NEWCLOTH_LOAD,
		NEWCLOTH,
	}

	/// <summary>
	/// 新衣装ステージのモデルID
	/// </summary>
	private const int STAGE_MODEL_ID = 6003;

	/// <summary>
	/// カメラアニメーション名
	/// </summary>
	private const string CAMERA_CLIP_NAME = "cam_new_cloth";

	private ProcessStateTransition<Modes> Processes;

	private LayoutManager lm;

	private Camera mainCamera;

	/// <summary>
	/// アバター使用時のモデル
	/// </summary>
	private AvatarObject animeAvatarObj;

	/// <summary>
	/// アバター未使用時のモデル（パラメータの職業・衣装・性別）
	/// </summary>
	private CharObject playerNC;

	/// <summary>
	/// 新衣装のステージ
	/// </summary>
	private MonsterObject newClothStage;

	/// <summary>
	/// Sky settings before the scene changed them; put back in OnEnd.
	/// </summary>
	private CameraClearFlags clearFlagPrev;
	private SkyManager.Types typePrev;
	private bool isChangedSky;

	/// <summary>
	/// Makes sure the result layout is opened only once.
	/// </summary>
	private bool openInterface;

	private void Init()
	{
		lm = LayoutManager.GetInstance();
		mainCamera = Camera.main;
		isChangedSky = false;
		openInterface = false;

		Processes = new ProcessStateTransition<Modes>();
		Processes.Add(Modes.NEWCLOTH_LOAD, ModeNewClothLoadStart, ModeNewClothLoadProcess, ModeNewClothLoadEnd);
		Processes.Add(Modes.NEWCLOTH, ModeNewClothStart, ModeNewClothProcess);
		Processes.Change(Modes.NEWCLOTH_LOAD);
	}

	public override void OnStart()
	{
		Init();
	}

	public override void OnResume()
	{
		Init();
	}

	public override void OnSuspend()
	{
	}

	public override void OnEnd()
	{
		if (mainCamera != null && mainCamera.animation != null)
		{
			mainCamera.animation.Stop();
		}
		GameVariables.cameraManager.revertFov();

		if (isChangedSky)
		{
			SkyManager.clearFlags = clearFlagPrev;
			SkyManager.Type = typePrev;
			SkyManager.Enable();
			isChangedSky = false;
		}

		if (animeAvatarObj != null)
		{
			animeAvatarObj.Destroy();
			animeAvatarObj = null;
		}
		ModelObject.safeClear<CharObject>(ref playerNC);
		ModelObject.safeClear<MonsterObject>(ref newClothStage);

		CntlAudio.GetInstance().setBgmNo(CntlAudio.BGM_ID.MYPAGE);
		CntlAudio.GetInstance().playBgm(true);

		Resources.UnloadUnusedAssets();
	}

	public override void OnProcess()
	{
		Processes.Process();
	}

	public override void OnDraw()
	{
	}

	private void ModeNewClothLoadStart()
	{
		CharObject playerObj = GameVariables.GetPlayerObjectAt(0);
		if (playerObj != null)
		{
			playerObj.SetVisible(false);
		}
		lm.OpenIndicator();

		// Without avatar info a tutorial avatar is used; during the tutorial the job's default
		// parts replace the equipped ones, on a copy so the player's own info is kept.
		if (GameVariables.IsUsedAvatar)
		{
			AvatarInfo info = GameVariables.GetPlayerAvatarInfoAt(0);
			if (info == null)
			{
				info = GameVariables.tutorialData.LoadAvatarInfo();
			}
			AvatarInfo animeInfo = new AvatarInfo();
			animeInfo.SetInfo(info);
			if (lm.IsTutorial())
			{
				animeInfo.OverrideDefaultJobParts(animeInfo.GetJob());
			}
			animeAvatarObj = new AvatarObject();
			animeAvatarObj.LoadFromInfo(animeInfo, false);
		}
		else
		{
			playerNC = CreateNewClothInfo().Load();
		}

		MonsterInfo monsterInfo = new MonsterInfo();
		// The stage for the new cloth is loaded as a monster model.
		monsterInfo.monsterModelId = STAGE_MODEL_ID;
		newClothStage = monsterInfo.Load();
	}

	/// <summary>
	/// The player's character with the job, cloth and gender of the params; a param that is
	/// missing or not a number keeps the player's value.
	/// </summary>
	private CharInfo CreateNewClothInfo()
	{
		CharInfo info = new CharInfo();
		CharInfo playerInfo = GameVariables.GetPlayerInfoAt(0);
		if (playerInfo != null)
		{
			info.Sex = playerInfo.Sex;
			info.Job = playerInfo.Job;
			info.clothId = playerInfo.clothId;
			info.FaceId = playerInfo.FaceId;
			info.Name = playerInfo.Name;
		}

		int value;
		if (TryGetNumberParam("jobId", out value) && System.Enum.IsDefined(typeof(CharInfo.Jobs), value))
		{
			info.Job = (CharInfo.Jobs)value;
		}
		if (TryGetNumberParam("clothId", out value))
		{
			info.clothId = value;
		}
		if (TryGetNumberParam("gender", out value) && System.Enum.IsDefined(typeof(CharInfo.Sexs), value))
		{
			info.Sex = (CharInfo.Sexs)value;
		}
		return info;
	}

	/// <summary>
	/// A received param as a number; the command may leave a param out (null).
	/// </summary>
	private bool TryGetNumberParam(string key, out int value)
	{
		object param = GetReceiveParam(key);
		value = 0;
		return param != null && int.TryParse(param.ToString(), out value);
	}

	private void ModeNewClothLoadProcess()
	{
		// Each return waits another frame; the animation starts only when the character and the
		// stage have both loaded.
		if (animeAvatarObj != null)
		{
			if (!animeAvatarObj.IsLoadDone())
			{
				return;
			}
		}
		else if (!playerNC.IsLoadDone)
		{
			return;
		}

		if (!newClothStage.IsLoadDone)
		{
			return;
		}

		Processes.Change(Modes.NEWCLOTH);
	}

	private void ModeNewClothLoadEnd()
	{
		if (animeAvatarObj != null)
		{
			animeAvatarObj.SetVisible(false);
		}
		else
		{
			playerNC.Create();
			playerNC.SetVisible(false);
		}

		newClothStage.Create();
		newClothStage.SetVisible(false);

		Animation animeComp = mainCamera.GetComponent<Animation>();
		if (null == animeComp)
		{
			animeComp = mainCamera.gameObject.AddComponent<Animation>();
		}
		animeComp.playAutomatically = false;

		// The clip is added only once, because the camera keeps its Animation component between
		// visits.
		if (animeComp.GetClip(CAMERA_CLIP_NAME) == null)
		{
			AnimationClip clipCamNewCloth = Resources.Load("camera/anim/" + CAMERA_CLIP_NAME, typeof(AnimationClip)) as AnimationClip;
			animeComp.AddClip(clipCamNewCloth, CAMERA_CLIP_NAME);
		}
	}

	private void ModeNewClothStart()
	{
		CharObject charObj = (animeAvatarObj != null) ? animeAvatarObj.GetBaseBodyObject() : playerNC;
		if (animeAvatarObj != null)
		{
			animeAvatarObj.SetVisible(true);
		}
		else
		{
			playerNC.SetVisible(true);
		}
		charObj.transform.position = Vector3.zero;
		charObj.transform.rotation = Quaternion.identity;
		charObj.Play(CharObject.Motions.ArmorGet, 0f, false, 1f);
		charObj.Play(CharObject.Motions.ArmorGetIdle, 0f, true, 1f);

		newClothStage.SetVisible(true);
		newClothStage.SetVisibleShadow(false);
		newClothStage.PlayAttack1(0f);

		GameVariables.cameraManager.setFov(30f, true);
		mainCamera.animation.Play(CAMERA_CLIP_NAME);

		clearFlagPrev = SkyManager.clearFlags;
		typePrev = SkyManager.Type;
		isChangedSky = true;
		SkyManager.clearFlags = CameraClearFlags.Skybox;
		SkyManager.Type = SkyManager.Types.Type_1;
		SkyManager.Enable();

		lm.CloseIndicator("SceneArmorGetAnimation.ModeNewClothStart");

		CntlAudio.GetInstance().stopBgm();
		CntlAudio.GetInstance().playSe(CntlAudio.SE_ID.WIN_RAID, 1.5f);

		SetEnabledBackScene(true);
	}

	private void ModeNewClothProcess()
	{
		// The result layout opens three seconds before the camera clip ends; if the clip is
		// shorter than 3 s it opens at once.
		Animation animeComp = mainCamera.animation;
		if (animeComp.isPlaying && (animeComp[CAMERA_CLIP_NAME].time < animeComp[CAMERA_CLIP_NAME].length - 3f))
		{
			return;
		}

		if (!openInterface)
		{
			// The tutorial uses a layout of its own.
			if (lm.IsTutorial())
			{
				lm.OpenLayout(20);
			}
			else
			{
				lm.OpenLayout(19);
			}
			openInterface = true;
		}
	}
}
