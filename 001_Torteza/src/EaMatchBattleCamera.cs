/*
 * Splits the multi-battle screen between two team cameras, animates that split, and also plays the
 * cutin, attack, monster pull-back and shake camera moves. Awake works out the default, full and
 * hidden viewport rects once and registers the single static instance. ChangeViewWithAnimation
 * stores start and end rects, and Update interpolates between them each frame while animeType is
 * Change, also updating the width ratio and the center line. The other moves are driven by iTween,
 * whose oncomplete message calls OnEndAnimation to set isEndAnimation. Any animeType other than
 * None blocks new view changes until a change finishes or ChangeDefaultView resets the state.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// マルチバトル時のカメラ制御
/// 基本はEaMatchBattleCameraを使用する
/// </summary>
public class EaMatchBattleCamera : MonoBehaviour {

	//======================================================
	// enum, var etc

	const float CHANGE_ANIME_TIME_DEFAULT = 0.3f;

	/// <summary>画面表示の状態</summary>
	public enum ViewType{
		None,
		Left,
		Center,
		Right,
		PlayerZoom,		// カットイン用(カメラ位置は変更する)
	}

	/// <summary>アニメーション中タイプ</summary>
	private enum AnimeType{
		None, // アニメ中じゃない
		Change, // 画面切り替えアニメ
		/// <summary>
		/// Update does nothing for this type, because iTween moves the camera by itself.
		/// </summary>
		Skill, // スキル発動アニメ
		Attack, // 攻撃アニメ
		MoveBackMonster, // モンスター引き戻しアニメ
	}


	/// <summary>
	/// Called once the Change animation reaches its end; every accepted ChangeViewWithAnimation
	/// call overwrites it, with null when no callback is given.
	/// </summary>
	public System.Action callbackChangeView;
	
	/// <summary>自チーム</summary>
	public Camera myTeamCamera;
	/// <summary>相手チーム</summary>
	public Camera otherTeamCamera;
	/// <summary>最前面の3Dカメラ</summary>
	public Camera frontCamera;
	
	/// <summary>自チームのTeamManager</summary>
	public EaMatchBattleTeamManager myTeamManager;
	/// <summary>相手チームのTeamManager</summary>
	public EaMatchBattleTeamManager otherTeamManager;


	/// <summary>2Dサイズフルサイズ</summary>
	private Rect mainViewRect;
	/// <summary>自チームの通常表示設定</summary>
	private Rect myTeamViewRectDefault;
	/// <summary>自チームの非表示設定</summary>
	private Rect myTeamViewRectHidden;
	/// <summary>自チームの通常位置</summary>
	private Vector3 myTeamPositionDefault;
	/// <summary>自チームの通常角度</summary>
	private Vector3 myTeamRotationDefault;
	/// <summary>相手チームの通常表示設定</summary>
	private Rect otherTeamViewRectDefault;
	/// <summary>相手チームの非表示設定</summary>
	private Rect otherTeamViewRectHidden;
	/// <summary>相手チームの通常位置</summary>
	private Vector3 otherTeamPositionDefault;
	/// <summary>相手チームの通常角度</summary>
	private Vector3 otherTeamRotationDefault;

	/// <summary>変更中・変更前のビュー状態</summary>
	private ViewType currentViewType = ViewType.Center;
	/// <summary>変更中・変更後のビュー状態</summary>
	private ViewType nextViewType = ViewType.None;
	/// <summary>変更中・自チームのビュー設定開始</summary>
	private Rect myTeamViewRectStart;
	/// <summary>変更中・自チームのビュー設定終了</summary>
	private Rect myTeamViewRectEnd;
	/// <summary>変更中・相手チームのビュー設定開始</summary>
	private Rect otherTeamViewRectStart;
	/// <summary>変更中・相手チームのビュー設定終了</summary>
	private Rect otherTeamViewRectEnd;
	/// <summary>変更中・開始時間タイム</summary>
	private float changeStartTime = 0.0f;
	/// <summary>自チームの表示率</summary>
	private float myTeamViewWidthPercent = 0.5f;
	/// <summary>相手チームの表示率</summary>
	private float otherTeamViewWidthPercent = 0.5f;
	/// <summary>カメラ切り替え速度</summary>
	private float changeAnimeTime = CHANGE_ANIME_TIME_DEFAULT;
	/// <summary>現在のアニメーションタイプ</summary>
	private AnimeType animeType = AnimeType.None;
	/// <summary>アニメーション終了フラグ</summary>
	private bool isEndAnimation = true;
	/// <summary>
	/// Run once by OnEndAnimation and then cleared; in this class only PlayMoveBackMonsterCamera
	/// sets it.
	/// </summary>
	private System.Action endAnimationCallback = null;
	/// <summary>アニメーションの対象オブジェクト</summary>
	private Transform targetTransform = null;
	/// <summary>アニメーションの対象座標</summary>
	private Vector3 targetPosition;
	/// <summary>画面状態変更時のセンターライン表示座標移動用</summary>
	private UISprite centerLineSprite;
	/// <summary>カメラ変更時の回転リセット用</summary>
	private Dictionary<GameObject, Quaternion> backUpPlayerRot = new Dictionary<GameObject, Quaternion>();
	/// <summary>センターラインの初期位置</summary>
	private Vector3 centerLineDefaultPos;
	/// <summary>NGUIのCameraのwidth</summary>
	private int nguiCameraWidth = 0;


	/// <summary>スキル時のカメラスタート位置（ローカル座標）</summary>
	static Vector3 SKILL_IN_START_POS = new Vector3(-40.0f, 18.0f, -20.0f);
	/// <summary>スキル時のカメラスタート角度</summary>
	static Vector3 SKILL_IN_START_ROT = new Vector3(2.0f, 30.0f, -5.0f);

	/// <summary>NGUI側のWidth設定（CenterLineの計算に使用）</summary>
	static int NGUI_PIXEL_WIDTH = 640;

	/// <summary>
	/// Set in Awake and cleared in OnDestroy, so GetInstance returns null before Awake and after
	/// destruction.
	/// </summary>
	static EaMatchBattleCamera instance = null;


	//======================================================
	public static EaMatchBattleCamera GetInstance( )
	{
		return instance;
	}

	///==========================================================================
	/// <summary>MonoBehaviourの初期化(GameObjectが無効でも実行される)</summary>
	///==========================================================================
	void Awake (){

		// 初期値の計算
		mainViewRect = Camera.main.rect;
		// The bottom tenth of the screen is left out of every team viewport: y starts at 0.1 and
		// height is 0.9, both in normalized viewport units.
		mainViewRect.y = 0.1f;
		mainViewRect.height = 0.9f;

		// 自チーム
		myTeamViewRectDefault = myTeamCamera.rect;
		// My team takes the left half of the main rect; a main rect with x 0 and width 1 gives x 0
		// and width 0.5.
		myTeamViewRectDefault.x = mainViewRect.x;
		myTeamViewRectDefault.width = mainViewRect.width / 2.0f;
		myTeamCamera.rect = myTeamViewRectDefault;

		// 自チーム非表示
		myTeamViewRectHidden = myTeamViewRectDefault;
		// The hidden my-team view has zero width at the left screen edge, so a change animation
		// shrinks it toward the left.
		myTeamViewRectHidden.x = 0.0f;
		myTeamViewRectHidden.width = 0.0f;

		// カメラ位置と角度の初期化
		myTeamPositionDefault = myTeamCamera.transform.localPosition;
		myTeamRotationDefault = myTeamCamera.transform.eulerAngles;

		// 相手チーム
		otherTeamViewRectDefault = otherTeamCamera.rect;
		// The other team fills the right half; with x 0 and width 1 this gives x 0.5 and width
		// 0.5.
		otherTeamViewRectDefault.x = mainViewRect.x + mainViewRect.width / 2.0f;
		otherTeamViewRectDefault.width = mainViewRect.width / 2.0f;
		otherTeamCamera.rect = otherTeamViewRectDefault;
		
		// 相手チーム非表示
		otherTeamViewRectHidden = otherTeamViewRectDefault;
		// The hidden other-team view has zero width at the right edge of its default rect (x 1.0
		// in that example), so it shrinks toward the right.
		otherTeamViewRectHidden.x = otherTeamViewRectDefault.x + otherTeamViewRectDefault.width;
		otherTeamViewRectHidden.width = 0.0f;
		
		// カメラ位置と角度の初期化
		otherTeamPositionDefault = otherTeamCamera.transform.localPosition;
		otherTeamRotationDefault = otherTeamCamera.transform.eulerAngles;
		
		// 最前面カメラ
		frontCamera.rect = mainViewRect;

		// ビュー状態初期化
		currentViewType = ViewType.Center;
		nextViewType = ViewType.None;

		instance = this;
		
	}

	///==========================================================================
	/// <summary>Componentの初期化（Active設定が無効だと実行されない</summary>
	///==========================================================================
	void Start () {
	}
	void OnDestroy()
	{
		instance = null;
	}
	
	///==========================================================================
	/// <summary>Frame毎の更新</summary>
	///==========================================================================
	void Update ()
	{
		// Each frame only the active animation type gets work; None and Skill need nothing here.
		switch(animeType){
			case AnimeType.Change: UpdateChangeView();break;
			case AnimeType.Skill: break;
			case AnimeType.Attack: UpdateAttackView();break;
			case AnimeType.MoveBackMonster: UpdateMoveBackMonsterView();break;
			default: break;
		}
	}

	///==========================================================================
	/// <summary>アニメーションでビューを変更中の処理</summary>
	///==========================================================================
	void UpdateChangeView(){
		// Normalized progress is elapsed time over duration: with the default 0.3 s, 0.15 s
		// elapsed gives 0.5. Values of 1 or more are never applied, because the branch below snaps
		// to the end rects instead.
		float currentTime = (Time.time - changeStartTime) / changeAnimeTime;
		
		// Rectの差を取る
		float diffMyTeamX = myTeamViewRectEnd.x - myTeamViewRectStart.x;
		float diffMyTeamW = myTeamViewRectEnd.width - myTeamViewRectStart.width;
		float diffOtherTeamX = otherTeamViewRectEnd.x - otherTeamViewRectStart.x;
		float diffOtherTeamW = otherTeamViewRectEnd.width - otherTeamViewRectStart.width;
		
		// Rectの現在情報を計算
		float currentMyTeamX = diffMyTeamX * currentTime + myTeamViewRectStart.x;
		float currentMyTeamW = diffMyTeamW * currentTime + myTeamViewRectStart.width;
		float currentOtherTeamX = diffOtherTeamX * currentTime + otherTeamViewRectStart.x;
		float currentOtherTeamW = diffOtherTeamW * currentTime + otherTeamViewRectStart.width;

		// 経過率が1以上なら終了
		if(currentTime >= 1.0) {
			
			myTeamCamera.rect = myTeamViewRectEnd;
			otherTeamCamera.rect = otherTeamViewRectEnd;
			
			// 各種値を元に戻す
			currentViewType = nextViewType;
			nextViewType = ViewType.None;
			animeType = AnimeType.None;
			
			// Team managers get the end notice before the caller's callback runs.
			SendEndChangeCameraToTeamManager(currentViewType);
		
			if(callbackChangeView != null){
				callbackChangeView();
			}
			
		}else{
			// Only x and width are animated; y and height are kept from each camera's current
			// rect.
			Rect myTeamCurrentViewRect = new Rect();
			myTeamCurrentViewRect.x = currentMyTeamX;
			myTeamCurrentViewRect.y = myTeamCamera.rect.y;
			myTeamCurrentViewRect.width = currentMyTeamW;
			myTeamCurrentViewRect.height = myTeamCamera.rect.height;
			
			Rect otherTeamCurrentViewRect = new Rect();
			otherTeamCurrentViewRect.x = currentOtherTeamX;
			otherTeamCurrentViewRect.y = otherTeamCamera.rect.y;
			otherTeamCurrentViewRect.width = currentOtherTeamW;
			otherTeamCurrentViewRect.height = otherTeamCamera.rect.height;
			
			myTeamCamera.rect = myTeamCurrentViewRect;
			otherTeamCamera.rect = otherTeamCurrentViewRect;
		}
		
		// My team's share of the full width, taking twice the default half width as the whole:
		// width 0.75 over 1.0 gives 0.75, leaving 0.25 for the other team. It is recomputed on
		// every frame of the change, including the final one.
		myTeamViewWidthPercent = myTeamCamera.rect.width / (myTeamViewRectDefault.width*2.0f);
		otherTeamViewWidthPercent = 1.0f - myTeamViewWidthPercent;

		UpdateCenterLinePosition();
	}

	///==========================================================================
	/// <summary>攻撃アニメーション中の処理</summary>
	/// <remarks>iTweenでカメラ位置変更は難しいのでLookAtで処理する</remarks>
	///==========================================================================
	void UpdateAttackView(){
		// Runs every frame while animeType is Attack, so the camera keeps facing the stored point
		// while iTween carries it along the path. OnEndAnimation does not reset animeType, so this
		// keeps running after the move until ChangeDefaultView sets it to None.
		myTeamCamera.transform.LookAt(targetPosition);
	}
	
	void UpdateMoveBackMonsterView(){
		// Works like the attack case but follows the live position of the recorded transform, so a
		// moving target stays in view.
		myTeamCamera.transform.LookAt(targetTransform.position);
	}
	
	///==========================================================================
	/// <summary>中心線を設定</summary>
	/// <remarks>初期状態  A-c-B なのでこの状態は  A c-B</remarks>
	///==========================================================================
	public void SetCenterLineSprite(UISprite sprite){
		centerLineSprite = sprite;
		centerLineDefaultPos = centerLineSprite.transform.localPosition;
	}

	///==========================================================================
	/// <summary>中心線設定の更新</summary>
	/// <remarks>フルサイズに近づくほど切れるので0のとき以外はSetActive(false)</remarks>
	///==========================================================================
	void UpdateCenterLinePosition(){
		if(centerLineSprite != null){
			Vector3 pos = centerLineSprite.transform.localPosition;
			// Maps the width ratio onto a 640-unit NGUI space centered on zero. NGUI_PIXEL_WIDTH/2
			// is integer division and gives -320, so ratio 0.5 gives x 0 and ratio 0.75 gives -320
			// + 480 = 160.
			pos.x = -NGUI_PIXEL_WIDTH/2 + NGUI_PIXEL_WIDTH*myTeamViewWidthPercent;
			centerLineSprite.transform.localPosition = pos;
			// 0に近くれば非表示
			if(myTeamViewWidthPercent <= 0.0f || myTeamViewWidthPercent >= 1.0f){
				centerLineSprite.gameObject.SetActive(false);
			}else{
				centerLineSprite.gameObject.SetActive(true);
			}
		}
	}


	///==========================================================================
	/// <summary>自チームカメラの取得</summary>
	///==========================================================================
	public Camera GetMyTeamCamera(){
		// Team number 0 is my team, and any other number returns the other team's camera.
		return GetTeamCamera(0);
	}
	///==========================================================================
	/// <summary>相手チームカメラの取得</summary>
	///==========================================================================
	public Camera GetOtherTeamCamera(){
		return GetTeamCamera(1);
	}
	///==========================================================================
	/// <summary>最前面の3Dカメラを取得</summary>
	///==========================================================================
	public Camera GetFront3DCamera(){
		return frontCamera;
	}
	
	///==========================================================================
	/// <summary>チームカメラの取得</summary>
	///==========================================================================
	public Camera GetTeamCamera(int teamNumber){
		if(teamNumber == 0) return myTeamCamera;
		return otherTeamCamera;
	}
	///==========================================================================
	/// <summary>チームビューの割合を取得</summary>
	///==========================================================================
	public float GetViewPercent(int teamNumber){
		if(teamNumber == 0) return myTeamViewWidthPercent;
		return otherTeamViewWidthPercent;
		
	}



	/// <summary>カメラを通常状態に戻す</summary>
	public void ChangeDefaultView(){
		// Snaps both cameras to their Awake-time pose and rect and stops any running iTween. In
		// this class only this method and the end of a Change animation set animeType back to
		// None, so this is the way out of the Skill, Attack and MoveBackMonster states.
		myTeamCamera.transform.localPosition = myTeamPositionDefault;
		myTeamCamera.transform.localRotation = Quaternion.Euler(myTeamRotationDefault);	// Angleからは計算しなくてよい
		myTeamCamera.rect = myTeamViewRectDefault;
		iTween.Stop(myTeamCamera.gameObject);
		
		otherTeamCamera.transform.localPosition = otherTeamPositionDefault;
		otherTeamCamera.transform.localRotation = Quaternion.Euler(otherTeamRotationDefault);	// Angleからは計算しなくてよい
		otherTeamCamera.rect = otherTeamViewRectDefault;
		iTween.Stop(otherTeamCamera.gameObject);
		
		currentViewType = ViewType.Center;
		nextViewType = ViewType.None;
		animeType = AnimeType.None;

		myTeamViewWidthPercent = 0.5f;
		otherTeamViewWidthPercent = 0.5f;

		UpdateCenterLinePosition();

		ResetPlayerRotation();
		// Only the start notice is sent; this instant change sends no end notice.
		SendStartChangeCameraToTeamManager(currentViewType);
	}



	///==========================================================================
	/// <summary>カメラをアニメーションで切り替える</summary>
	/// <remarks>カメラを切り替えるアニメーション</remarks>
	///==========================================================================
	public void ChangeViewWithAnimation(ViewType _viewType, System.Action _callback = null, float speedScale = 1.0f){
		// Returns without doing anything while any animation runs, including Skill, Attack and
		// MoveBackMonster, and when the target is already the current view; in both cases the
		// callback is not stored and never called.
		if(animeType != AnimeType.None) {
			return;
		}
		if(currentViewType == _viewType) {
			return;
		}
		
		// 現在時間を記録
		changeStartTime = Time.time;
		
		// 次の状態を記録
		nextViewType = _viewType;
		callbackChangeView = _callback;
		
		// 変更前の状態を記録
		myTeamViewRectStart = myTeamCamera.rect;
		otherTeamViewRectStart = otherTeamCamera.rect;
		
		// 変更後の状態を確定
		switch(nextViewType){
			// Left gives my team the whole main rect and collapses the other team to the right,
			// Right is the mirror of that, and Center returns both to the half rects.
			case ViewType.Left: myTeamViewRectEnd = mainViewRect;otherTeamViewRectEnd = otherTeamViewRectHidden;break;
			case ViewType.Center: myTeamViewRectEnd = myTeamViewRectDefault;otherTeamViewRectEnd = otherTeamViewRectDefault;break;
			case ViewType.Right: myTeamViewRectEnd = myTeamViewRectHidden;otherTeamViewRectEnd = mainViewRect;break;
			default: break;
		}
		
		// アニメーション開始
		animeType = AnimeType.Change;

		// カメラ切り替えアニメは移動の度に変更する
		changeAnimeTime = CHANGE_ANIME_TIME_DEFAULT / speedScale;

		// Team managers hear the target view at the start, while currentViewType keeps the old
		// view until the animation ends.
		SendStartChangeCameraToTeamManager(nextViewType);

		// Players turned toward a cutin camera are restored before the split begins.
		ResetPlayerRotation();
	}


	/// <summary>カメラ切り替えが完了している</summary>
	public bool IsEndChangeView(){
		if(animeType == AnimeType.None){
			return true;
		}
		return false;
	}

	///==========================================================================
	/// <summary>スキル用のカットインカメラ</summary>
	/// <remarks>プレイヤー依存せず、一定距離・角度に移動してキャラを表示させる</remarks>
	///==========================================================================
	public void PlayCutinSkillCamera(GameObject obj, int teamNumber){

		// プレイヤーの向きを保存
		float angle;
		Vector3 axis;
		Quaternion cq = obj.transform.localRotation;
		cq.ToAngleAxis(out angle, out axis);


		Camera camera = GetCameraInTeam(teamNumber);

		// プレイヤーの横からカメラを向かわせる
		Vector3 cameraPos = SKILL_IN_START_POS;
		// The camera start is the fixed offset shifted by the player's x and z, with z pulled back
		// a further 60. A player at local (10, 0, 100) puts the camera at (-30, 18, 20); the
		// player's y is not used.
		cameraPos.x += obj.transform.localPosition.x;
		cameraPos.z += obj.transform.localPosition.z - 60.0f;
		camera.transform.localPosition = cameraPos;
		camera.transform.localRotation = Quaternion.Euler(SKILL_IN_START_ROT);	// Angleからは計算しなくてよい

		// プレイヤーの角度を戻す用に記録しておく
		if(backUpPlayerRot.ContainsKey(obj)){
			backUpPlayerRot.Remove(obj);
		}
		backUpPlayerRot.Add(obj, obj.transform.rotation);



		// プレイヤー座標は一旦カメラに合わせて、角度調整
		Vector3 temp = camera.transform.position;
		temp.y = obj.transform.position.y;
		obj.transform.LookAt(temp);

		Vector3 angles = obj.transform.localEulerAngles;
		angles.y -= 30.0f;
		obj.transform.localEulerAngles = angles;
	
		// The camera moves 65% of the way from its start to a point 15 to the right of and 12
		// above the player. In the example, target (25, 12, 100) minus camera (-30, 18, 20) is
		// (55, -6, 80); scaled, that is (35.75, -3.9, 52), so the move ends at (5.75, 14.1, 72).
		Vector3 targetPos = obj.transform.localPosition;
		targetPos.x += 15.0f;
		targetPos.y += 12.0f;

		Vector3 point = targetPos - camera.transform.localPosition;
		point *= 0.65f;

		Vector3 p = camera.transform.localPosition + point;

		// When the 0.5 s move finishes, iTween sends OnEndAnimation to this object by name, which
		// sets isEndAnimation.
		iTween.MoveTo(camera.gameObject, iTween.Hash(
			"islocal", true,
			"x", p.x, "y", p.y, "z", p.z,
			"time", 0.5f,
			"easetype", iTween.EaseType.easeOutQuart,
			"oncomplete", "OnEndAnimation",
			"oncompletetarget", this.gameObject));
			

		// アニメーション終了フラグをリセット
		animeType = AnimeType.Skill;
		// IsEndAnimation reports false until the iTween move completes.
		isEndAnimation = false;

		// この後は、EaMatchBattleCardManagerのLookAtSet、他のカードはリセットに任せる
	}

	///==========================================================================
	/// <summary>攻撃時のカメラ演出</summary>
	///==========================================================================
	public void PlayCutInAttack(GameObject _targetGameObj){
		// The look target sits 20 above the target's world position and 45 toward negative z from
		// it.
		targetPosition = _targetGameObj.transform.position;
		targetPosition.y += 20.0f;
		targetPosition.z -= 45.0f;

		string pathName;
		// A local x of -0.1 or more counts as the right side, so a target at x 0 uses the left
		// path.
		if(_targetGameObj.transform.localPosition.x >= -0.1f){
			// 敵プレイヤーが右側にいる
			pathName = "AttackPathLeft";
		}else{
			// 敵プレイヤーが左側にいる
			pathName = "AttackPathRight";
		}

		GameObject teamCamera = myTeamCamera.gameObject;
	
		// The camera follows the named iTweenPath for 0.7 s while UpdateAttackView keeps it aimed
		// at targetPosition.
		iTween.MoveTo(teamCamera, iTween.Hash(
			"path", iTweenPath.GetPath(pathName),
			"time", 0.7,
			"easetype", iTween.EaseType.easeOutQuad,
			"oncomplete", "OnEndAnimation",
			"oncompletetarget", this.gameObject ));

		

	
		// アニメーション終了フラグをリセット
		animeType = AnimeType.Attack;
		isEndAnimation = false;
	}

	///==========================================================================
	/// <summary>アニメーション終了管理</summary>
	///==========================================================================
	public bool IsEndAnimation(){
		return isEndAnimation;
	}

	private Camera GetCameraInTeam(int teamNumber){
		Camera camera;
		if(teamNumber == 0) {
			camera = myTeamCamera;
		}else{
			camera = otherTeamCamera;
		}
		return camera;		
	}

	/// <summary>
	/// iTween's oncomplete message calls this for all three iTween moves. The callback is cleared
	/// after one run, so a later move that sets none does not repeat it.
	/// </summary>
	private void OnEndAnimation(){
		isEndAnimation = true;

		if(endAnimationCallback != null){
			endAnimationCallback();
			endAnimationCallback = null;
		}
	}


	/// <summary>プレイヤーのモンスター引き戻しアニメーション</summary>
	public void PlayMoveBackMonsterCamera(Transform _targetTransform, float time){

		// Viewの対象を記録
		targetTransform = _targetTransform;

		GameObject obj = myTeamCamera.gameObject;

		// The caller gives the duration; when the move ends, OnEndAnimation runs
		// OnEndMoveBackMonster, which shakes the camera.
		iTween.MoveTo(obj, iTween.Hash(
			"path", iTweenPath.GetPath("MoveBackMonster"),
			"time", time,
			"easetype", iTween.EaseType.easeOutQuad,
			"oncomplete", "OnEndAnimation",
			"oncompletetarget", this.gameObject ));
			
		


		// アニメーション終了フラグをリセット
		animeType = AnimeType.MoveBackMonster;
		endAnimationCallback = OnEndMoveBackMonster;
		isEndAnimation = false;
	}
	
	private void OnEndMoveBackMonster(){
		// A stronger shake than the attack default, with heights from 2 to 10 instead of 2 to 5.
		PlayShake(2.0f, 10.0f);
	}

	
	private void ResetPlayerRotation(){
		// Puts every player saved by PlayCutinSkillCamera back to its saved world rotation and
		// empties the store, so each saved rotation is applied once.
		foreach( KeyValuePair<GameObject, Quaternion> keyVal in backUpPlayerRot){ 
			keyVal.Key.transform.rotation = keyVal.Value;
		}
		backUpPlayerRot.Clear();
	}



	///==========================================================================
	/// <summary>攻撃時のカメラ揺れのデフォルト</summary>
	///==========================================================================
	public void PlayShakeAttack(){
		float min = 2.0f;
		float max = 5.0f;
		PlayShake(min, max);
	}

	///==========================================================================
	/// <summary>カメラを揺らす演出</summary>
	///==========================================================================
	public void PlayShake(float min = 2.0f, float max = 10.0f){

		// 渡せる変数がOne Argしかない…
		string param = min + "," + max;

		// 多重起動防止
		StopCoroutine("Shake");
		// StartCoroutine by name passes a single object, so min and max travel as one comma-joined
		// string. Stopping by name first keeps only one shake running at a time.
		StartCoroutine("Shake", param);
	}
	
	IEnumerator Shake(object param)
	{
		// 引数がstringしか許可されていないので分割する
		string[] paramStrings = param.ToString().Split(',');
		float min = float.Parse(paramStrings[0]);
		float max = float.Parse(paramStrings[1]);
		

		GameObject obj = myTeamCamera.gameObject;
		// Waits one frame before recording the rest position, then moves the camera ten times,
		// alternating up and down by a new random height between min and max. The offsets add to
		// the current position, so the camera drifts between steps, and the last line snaps it
		// back to the recorded local position.
		yield return 0;
		Vector3 defPosition = obj.transform.localPosition;
		float moveVec = 1.0f;
		float moveHeight = UnityEngine.Random.Range(min, max);
		for(int i = 0; i < 10; ++i){
			obj.transform.position += new Vector3(0.0f, moveVec * moveHeight, 0.0f);
			moveHeight = UnityEngine.Random.Range(min, max);
			moveVec *= -1.0f;
			yield return new WaitForSeconds(0.01f);
		}
		obj.transform.localPosition = defPosition;
	}



	///==========================================================================
	/// <summary>チームマネージャに変更開始を通知</summary>
	///==========================================================================
	private void SendStartChangeCameraToTeamManager(ViewType viewType){
		// Both managers are optional, and a null one is skipped.
		if(myTeamManager != null){
			myTeamManager.OnStartChangeCamera(viewType);
		}

		if(otherTeamManager != null){
			otherTeamManager.OnStartChangeCamera(viewType);
		}
	}
	/// <summary>チームマネージャに変更終了を通知</summary>
	private void SendEndChangeCameraToTeamManager(ViewType viewType){
		if(myTeamManager != null){
			myTeamManager.OnEndChangeCamera(viewType);
		}
		if(otherTeamManager != null){
			otherTeamManager.OnEndChangeCamera(viewType);
		}
	}

}
