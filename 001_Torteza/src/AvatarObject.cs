using UnityEngine;
using System;
using System.Collections.Generic;
using Torteza.ea;


/// <summary>
/// Wraps one avatar's root GameObject and its AvatarModel. Model loading and parts changes run as
/// polled steps registered through Main.RegistProceses. The State field keeps a second parts
/// operation from starting while one is pending.
/// </summary>
public class AvatarObject
{
	/// <summary>
	/// The constructor puts the root object on this layer; SetLayer can move it and all its
	/// children to another layer later.
	/// </summary>
	public static string LAYER_NAME = EaUtility.LAYER_AVATAR;
	
	
	/// <summary>
	/// None means no parts operation is pending. UpdateParts and AddPartsApi block new UpdateParts
	/// and AddPartsWithLoad calls, and they make IsLoadDone return false.
	/// </summary>
	private enum State
	{
		None,
		UpdateParts,
		AddPartsApi,
	}
	
	
	public GameObject gameObj;
	public BoxCollider collider;
	
	
	private AvatarModel model;
	private AvatarInfo info;
	/// <summary>
	/// These hold the parts being loaded and their info until ProcessUpdateParts attaches them;
	/// that method then sets both back to null.
	/// </summary>
	private AvatarParts updateParts;
	private AvatarInfo.PartsInfo updatePartsInfo;
	private State state;
	/// <summary>
	/// These keep the request arguments so that ProcessAddPartsForApi can send the request later if
	/// another avatar holds the shared AvatarApi. overridePosition goes back to None after it is
	/// applied.
	/// </summary>
	private AvatarInfo.PartsCategory loadPartsCategory;
	private int loadPartsId;
	private AvatarInfo.AttachPosition overridePosition;
	/// <summary>
	/// This is static, so all AvatarObject instances share it. It is null while the API is free and
	/// points to the avatar whose request is in flight.
	/// </summary>
	private static AvatarObject apiUser;
	
	
	/// <summary>
	/// LoadFromInfo records these, and ProcessLoad applies them once the model reports that it has
	/// loaded.
	/// </summary>
	private bool isVisibleWithLoad;
	private bool isAddColliderWithLoad;
	/// <summary>
	/// This starts as true, so an avatar that was never loaded reports done. LoadFromInfo sets it
	/// to false until ProcessLoad sees the model finish.
	/// </summary>
	private bool isDone = true;
	/// <summary>
	/// This remembers the last weapon visibility, so SetVisible can hide the weapon again after it
	/// changes the body's visibility.
	/// </summary>
	private bool isVisibleWeapon = true;
	
	
	/// <summary>
	/// With center y 20 and height 40, the box spans y 0 to 40, so its bottom sits at the root
	/// origin. It spans x -12.5 to 12.5 and z -7.5 to 7.5.
	/// </summary>
	static Bounds DEFAULT_BOUNDS
		= new Bounds(){center = new Vector3(0.0f, 20.0f, 0.0f),
					   size = new Vector3(25.0f, 40.0f, 15.0f)};
	
	
	/// <summary>
	/// PlayMotionRandom picks one of these four entries with equal chance. The None entry stands
	/// for "play an attack" and is not played directly.
	/// </summary>
	static List<CharObject.Motions> motionTable =
		new List<CharObject.Motions>(){
			CharObject.Motions.None,
			CharObject.Motions.Jump,
			CharObject.Motions.Byby,
			CharObject.Motions.AttackSkill02,
	};
	
	
	/// <summary>
	/// PlayMotionForIdling plays one of these five entries directly, each with a 1 in 5 chance.
	/// </summary>
	static List<CharObject.Motions> idlingRandomMotionTable =
		new List<CharObject.Motions>(){
			CharObject.Motions.Jump,
			CharObject.Motions.Byby,
			CharObject.Motions.AttackSkill02,
			CharObject.Motions.Walk,
			CharObject.Motions.Dash,
	};
	
	
	/// <summary>
	/// コンストラクタ
	/// </summary>
	public AvatarObject ()
	{
		// The root object exists from construction, but the model is only built when LoadFromInfo
		// calls Create.
		gameObj = new GameObject();
		gameObj.layer = LayerMask.NameToLayer(LAYER_NAME);
		gameObj.name = "Avatar";
	}
	
	
	/// <summary>
	/// 破棄処理
	/// </summary>
	public void Destroy ()
	{
		// This dereferences model without a check, so LoadFromInfo must have run before Destroy is
		// called.
		model.Destroy();
		GameObject.Destroy(gameObj);
	}
	
	
	/// <summary>
	/// 設定情報からアバターを読み込み作成します
	/// </summary>
	/// <param name="_info">Info.</param>
	public void LoadFromInfo(AvatarInfo _info,
							 bool isDoneVisible = false,
							 bool addCollider = false,
							 bool withUnload = true)
	{
		info = _info;
		
		// Create builds and loads the model only on the first call. Calling again replaces the
		// info field but keeps the existing model.
		Create(withUnload);
		
		// This is set after Create so that IsLoadDone stays false until ProcessLoad sees the model
		// finish loading.
		isDone = false;
		
		isVisibleWithLoad = isDoneVisible;
		
		isAddColliderWithLoad = addCollider;
		
		// Main polls ProcessLoad, which returns true once the model has loaded and the deferred
		// settings have been applied.
		Main.RegistProceses(ProcessLoad);
	}
	
	
	/// <summary>
	/// 現在の設定情報を取得します
	/// </summary>
	/// <returns>The info.</returns>
	public AvatarInfo GetInfo ()
	{
		return info;
	}
	
	
	/// <summary>
	/// 作成
	/// </summary>
	void Create (bool withUnload)
	{
		if ( model == null ) {
			model = new AvatarModel(gameObj);
			
			model.LoadModel(info, withUnload);
		}
	}
	
	
	/// <summary>
	/// モデル情報の読み込みが完了した時、trueになる
	/// </summary>
	/// <returns><c>true</c>, if load done was ised, <c>false</c> otherwise.</returns>
	public bool IsLoadDone ()
	{
		// A pending parts operation makes this false even when the base model finished loading
		// long ago.
		if ( state != State.None )
			return false;
		
		return isDone;
	}
	
	
	/// <summary>
	/// Boxコライダーを追加します
	/// </summary>
	public BoxCollider AddDefaultBoxCollider ()
	{
		BoxCollider col = null;
		
		// If a BoxCollider already exists, it is returned unchanged: its bounds are not reset and
		// it is not stored in the collider field.
		if ( model != null && gameObj != null ) {
			col = gameObj.GetComponent<BoxCollider>();
			if ( col == null ) {
				col = gameObj.AddComponent<BoxCollider>();
				col.center = DEFAULT_BOUNDS.center;
				col.size = DEFAULT_BOUNDS.size;
				
				collider = col;
			}
		}
		
		return col;
	}
	
	
	/// <summary>
	/// Boxコライダーを削除します
	/// </summary>
	public void RemoveBoxCollider ()
	{
		if ( gameObj != null ) {
			BoxCollider col = gameObj.GetComponent<BoxCollider>();
			if ( col != null ) {
				// Unity destroys the component at the end of the frame, but collider is cleared at
				// once, so SetEnabledCollider does nothing from here on.
				GameObject.Destroy(col);
				collider = null;
			}
		}
	}
	
	
	/// <summary>
	/// Avatarを表示or非表示
	/// </summary>
	public void SetVisible (bool visible)
	{
		if ( model != null ) {
			CharObject chr = model.GetBaseBody();
			chr.SetVisible(visible);
			
			// This reapplies a hidden weapon after the body's visibility changes, so a weapon
			// hidden earlier stays hidden when the avatar is shown.
			if ( isVisibleWeapon == false ) {
				SetVisibleWeapon(false);
			}
		}
	}
	
	
	public void SetVisibleToAlpha (bool visible, float time=0.1f, Action callback=null)
	{
		if ( model != null ) {
			// The fade component is added on first use. Showing fades alpha from 0 to 1 over time,
			// and hiding fades from 1 to 0. The callback is passed to ToAlpha.
			AvatarAnimation anim = GetAvatarAnimation();
			if ( visible ) {
				anim.ToAlpha(0, 1, time, callback);
			} else {
				anim.ToAlpha(1, 0, time, callback);
			}
		}
	}
	
	
	public void SetVisibleShadow (bool visible)
	{
		if ( model != null ) {
			CharObject chr = model.GetBaseBody();
			chr.SetVisibleShadow(visible);
		}
	}
	
	
	/// <summary>
	/// Avatarのコライダーを有効or無効
	/// </summary>
	public void SetEnabledCollider (bool _enabled)
	{
		if ( collider != null ) {
			collider.enabled = _enabled;
		}
	}
	
	
	/// <summary>
	/// モーションを再生
	/// </summary>
	public void PlayMotion (CharObject.Motions motion, float fadeTime=0.0f, bool isQueueing=false, float speed=1.0f, bool isLoop=false)
	{
		if ( model != null ) {
			CharObject chr = model.GetBaseBody();
			chr.Play(motion, fadeTime, isQueueing, speed);
			// The loop flag is set for this motion after Play starts it.
			chr.SetAnimationLoop(motion, isLoop);
		}
	}
	
	
	/// <summary>
	/// モーションを停止
	/// </summary>
	public void StopMotion (CharObject.Motions motion)
	{
		if ( model != null ) {
			CharObject chr = model.GetBaseBody();
			chr.Stop(motion);
		}
	}
	
	
	public bool IsPlayingByMotion (CharObject.Motions motion)
	{
		if ( model != null ) {
			return model.GetBaseBody().IsPlaying(motion);
		}
		
		return false;
	}
	
	
	public bool IsPlayingByMotionName (string motionName)
	{
		if ( model != null ) {
			return model.GetBaseBody().IsPlayingByMotionName(motionName);
		}
		
		return false;
	}
	
	
	/// <summary>
	/// 攻撃モーションを再生
	/// </summary>
	public string PlayAttack (bool isBattleIdling=true)
	{
		if ( model != null ) {
			// With integer arguments, Range excludes its maximum, so attackIndex is 0, 1 or 2.
			int attackIndex = UnityEngine.Random.Range(0, 3);
			CharObject chr = model.GetBaseBody();
			return model.GetBaseBody().PlayAttack(0.1f, attackIndex, 1, isBattleIdling);
		}
		
		// This returns an empty string when no model exists.
		return string.Empty;
	}
	
	
	public void PlayIdlingDefault ()
	{
		// This plays the non-battle idle with no fade and without queueing.
		PlayIdling(0f, false, 1.0f, false);
	}


	/// <summary>
	/// 待機モーションを再生
	/// </summary>
	public void PlayIdling (float fadeTime=0.0f, bool isQueueing=false, float speed=1.0f, bool isBattle=true)
	{
		if ( model != null ) {
			model.GetBaseBody().PlayIdling(fadeTime, isQueueing, isBattle);
		}
	}
	
	
	/// <summary>
	/// 待機モーションが再生中かどうか
	/// </summary>
	public bool IsPlayingIdling (bool isBattle=true)
	{
		if ( model != null ) {
			return model.GetBaseBody().IsPlayingIdling(isBattle);
		}
		
		return false;
	}
	
	
	public void PlayWalk ()
	{
		if ( model != null ) {
			// The Walk motion is queued (isQueueing true) instead of cutting off the current
			// motion.
			model.GetBaseBody().Play(CharObject.Motions.Walk, 0.0f, true, 1f);
		}
	}
	
	
	/// <summary>
	/// ランダムでモーション再生
	/// </summary>
	public void PlayMotionRandom ()
	{
		if ( model != null ) {
			// For example, if Range(0, 4) returns 0, the motion is None and PlayAttack runs; if it
			// returns 2, Byby plays.
			CharObject.Motions motion = motionTable[UnityEngine.Random.Range(0, motionTable.Count)];
			if ( motion == CharObject.Motions.None ) {
				PlayAttack();
			} else {
				model.GetBaseBody().Play(motion, 0f, false, 1f);
				// The non-battle idle is queued with a 0.5 fade, so the avatar returns to idling
				// after the chosen motion.
				model.GetBaseBody().PlayIdling(0.5f, true, false);
			}
		}
	}
	
	
	/// <summary>
	/// 待機中のランダムモーション再生
	/// </summary>
	public void PlayMotionForIdling ()
	{
		if ( model != null ) {
			CharObject.Motions motion = idlingRandomMotionTable[UnityEngine.Random.Range(0, idlingRandomMotionTable.Count)];
			model.GetBaseBody().Play(motion, 0.0f, false, 1.0f);
			model.GetBaseBody().PlayIdling(0.5f, true, false);
		}
	}
	
	
	/// <summary>
	/// Setter Hair Color
	/// </summary>
	public void SetHairColor (Color col)
	{
		if ( model != null ) {
			model.SetHairColor(col);
		}
	}
	
	
	/// <summary>
	/// 職タイプIDを取得します
	/// </summary>
	public int GetJobID ()
	{
		if ( model != null ) {
			return (int)model.Info.GetJob();
		}
		
		// This falls back to 1 when no model exists.
		return 1;
	}
	
	
	/// <summary>
	/// 頭ボーンを取得する
	/// </summary>
	public GameObject GetBoneHeadObject ()
	{
		if ( model != null ) {
			return model.GetBoneHeadObject();
		}
		
		return null;
	}
	
	
	/// <summary>
	/// Materialの色を取得
	/// </summary>
	public Color[] GetMaterialColors (AvatarInfo.AttachPosition _position)
	{
		// The result is null when no model exists.
		Color[] cols = null;
		
		if ( model != null ) {
			return model.GetMaterialColors(_position);
		}
		
		return cols;
	}
	
	
	/// <summary>
	/// 親を設定
	/// </summary>
	public void SetParentTransform (Transform tf)
	{
		if ( gameObj != null ) {
			// After reparenting, the local transform is reset, so the avatar sits at the parent's
			// origin with no rotation and unit scale. The base body's own transform is reset the
			// same way.
			gameObj.transform.parent = tf;
			gameObj.transform.localPosition = Vector3.zero;
			gameObj.transform.localRotation = Quaternion.Euler(Vector3.zero);
			gameObj.transform.localScale = Vector3.one;
			
			if ( model != null ) {
				CharObject chrObj = model.GetBaseBody();
				if ( chrObj != null && chrObj.obj != null ) {
					Transform chrTf = chrObj.obj.transform;
					chrTf.localPosition = Vector3.zero;
					chrTf.localRotation = Quaternion.Euler(Vector3.zero);
					chrTf.localScale = Vector3.one;
				}
			}
		}
	}
	
	
	/// <summary>
	/// ローカルポジション
	/// </summary>
	public void SetLocalPosition (Vector3 pos)
	{
		if ( gameObj != null ) {
			gameObj.transform.localPosition = pos;
		}
	}
	
	
	public Vector3 GetLocalPosition ()
	{
		Vector3 pos = Vector3.zero;
		
		if ( gameObj != null ) {
			pos = gameObj.transform.localPosition;
		}
		
		return pos;
	}
	
	
	/// <summary>
	/// ローカル回転
	/// </summary>
	public void SetLocalRotationEuler (Vector3 rot)
	{
		if ( gameObj != null ) {
			gameObj.transform.localRotation = Quaternion.Euler(rot);
		}
	}
	
	
	/// <summary>
	/// ローカルサイズ
	/// </summary>
	public void SetLocalScale (Vector3 scale)
	{
		if ( gameObj != null ) {
			gameObj.transform.localScale = scale;
		}
	}
	
	
	public void SetLayer (int layer)
	{
		ChangeLayer(gameObj, layer);
	}
	
	
	/// <summary>
	/// This recurses depth first, so every descendant gets the layer. obj must not be null.
	/// </summary>
	void ChangeLayer (GameObject obj, int layer)
	{
		obj.layer = layer;
		
		foreach ( Transform tf in obj.transform ) {
			GameObject child = tf.gameObject;
			ChangeLayer(child, layer);
		}
	}
	
	
	/// <summary>
	/// クローンを作る
	/// </summary>
	public AvatarObject Clone ()
	{
		AvatarObject clone = new AvatarObject();
		// The clone gets its own AvatarInfo built from this one, loads hidden, without a collider
		// and with withUnload false. It finishes loading asynchronously, so poll its IsLoadDone.
		clone.LoadFromInfo(new AvatarInfo(this.info), false, false, false);
		return clone;
	}
	
	
	/// <summary>
	/// 現在の装備品をを更新する
	/// </summary>
	/// <param name="updateInfo">装備品情報</param>
	public void UpdateParts (AvatarInfo.PartsInfo updateInfo)
	{
		// The call is dropped silently while another parts operation is pending.
		if ( state != State.None )
			return;
		
		updateParts = new AvatarParts(model, updateInfo, CharInfo.Sexs.None);
		updateParts.Load();
		
		updatePartsInfo = updateInfo;
		
		// Once state leaves None, IsLoadDone reports false until ProcessUpdateParts attaches the
		// parts.
		state = State.UpdateParts;
		Main.RegistProceses(ProcessUpdateParts);
	}
	
	
	/// <summary>
	/// 装備品を追加する
	/// </summary>
	public void AddParts (AvatarParts parts)
	{
		// This attaches at once, with no state check and no loading step.
		model.AttachParts(parts);
	}
	
	
	/// <summary>
	/// 装備品を追加する(サーバーから呼び出す)
	/// </summary>
	public void AddPartsWithLoad (AvatarInfo.PartsCategory category, int partsId, AvatarInfo.AttachPosition _overridePosition = AvatarInfo.AttachPosition.None)
	{
		if ( state != State.None )
			return;
		
		AvatarApi api = AvatarApi.GetInstance();
		// The request goes through the shared AvatarApi instance, so only one avatar uses it at a
		// time; others wait in ProcessAddPartsForApi until it is free.
		loadPartsCategory = category;
		loadPartsId = partsId;
		overridePosition = _overridePosition;
		// If the API is free, this avatar claims it and sends the request now. Otherwise
		// ProcessAddPartsForApi sends the request on the first poll after the API is released.
		if ( apiUser == null ) {
			apiUser = this;
			api.RequestEquipmentPartsInfoOne(category, partsId);
		}
		Main.RegistProceses(ProcessAddPartsForApi);
		
		state = State.AddPartsApi;
	}
	
	
	/// <summary>
	/// 装備品を削除する
	/// </summary>
	public void RemovePartsByInfo (AvatarInfo.PartsInfo partsInfo)
	{
		model.RemoveParts(partsInfo);
		
		// Hair is made visible again only when info returns null for Head parts.
		AvatarInfo.PartsInfo[] hairInfos = this.info.FindPartsAllByCategory(AvatarInfo.PartsCategory.Head);
		if ( hairInfos == null ) {
			model.SetVisibleHair(true);
		}
	}
	
	
	/// <summary>
	/// 武器を取り外す
	/// </summary>
	public void RemoveWeapon ()
	{
		if ( model != null ) {
			model.RemoveWeaponParts();
		}
	}
	
	
	/// <summary>
	/// 武器を表示On/Offにする
	/// </summary>
	public void SetVisibleWeapon (bool _visible)
	{
		if ( model != null ) {
			CharObject chr = model.GetBaseBody();
			
			//キャラクタ非表示を考慮する(装備品表示ON/OFFが先に来てしまった時)
			if ( _visible ) {
				if ( chr.IsVisible() ) {
					model.SetVisibleWeaponParts(_visible);
				}
			} else {
				model.SetVisibleWeaponParts(_visible);
			}
			
			// The value is recorded even when showing was skipped because the body was hidden. A
			// later SetVisible call then relies on it.
			isVisibleWeapon = _visible;
		}
	}
	
	
	/// <summary>
	/// 指定の装備品が装着中かどうか
	/// </summary>
	public bool HasSameParts (AvatarInfo.PartsInfo partsInfo)
	{
		// The check is made against the stored info, not against the parts attached to the model.
		return this.info.HasSamePartsInfo(partsInfo);
	}
	
	
	public GameObject GetRootGameObject ()
	{
		return this.gameObj;
	}
	
	
	/// <summary>
	/// ルートGameObjectのポジションを基準とした中心座標を取得。
	/// </summary>
	/// <returns>The center position.</returns>
	public Vector3 GetCenterPosition ()
	{
		Vector3 startPosition = gameObj.transform.position;
		Vector3 endPosition = GetBoneHeadObject().transform.position;
		// The y value is the midpoint between the root and the head bone, plus 0.05. For example,
		// a root at 0 and a head at 1.6 give 0.8 + 0.05 = 0.85. This needs a model, because
		// GetBoneHeadObject returns null without one.
		float centerPositionY = ( ( endPosition.y - startPosition.y ) / 2 ) + startPosition.y;
		return new Vector3{x = startPosition.x, y = centerPositionY + 0.05f, z = startPosition.z};
	}
	
	
	public CharObject GetBaseBodyObject ()
	{
		if ( model != null )
			return model.GetBaseBody();
		
		return null;
	}
	
	
	/// <summary>
	/// プロセス: 装備品追加API
	/// </summary>
	bool ProcessAddPartsForApi ()
	{
		AvatarApi api = AvatarApi.GetInstance();
		// Waiting avatars return false on each poll while another avatar holds the API. The first
		// one polled after it is released claims it and sends its stored request.
		if ( apiUser != this ) {
			if ( apiUser != null )
				return false;
			apiUser = this;
			api.RequestEquipmentPartsInfoOne(loadPartsCategory, loadPartsId);
		}
		if ( api.IsDone() ) {
			// The API is released before the response is parsed, so the next waiting avatar can
			// claim it on its next poll.
			apiUser = null;
			state = State.None;
			
			// On error, state goes back to None and the requested part is not added.
			if ( !api.IsError() ) {
				JSONObject json = api.GetJsonObject();
				
				AvatarInfo.PartsInfo pInfo = new AvatarInfo.PartsInfo();
				pInfo.Parse(json);
				
				if ( overridePosition != AvatarInfo.AttachPosition.None ) {
					pInfo.ChangeAttachPosition(overridePosition);
					overridePosition = AvatarInfo.AttachPosition.None;
				}
				
				
				// state is already None at this point, so UpdateParts passes its check and moves
				// on to the UpdateParts state. The flow runs AddPartsApi, then UpdateParts, then
				// None.
				UpdateParts(pInfo);
			}
			
			return true;
		} else {
			return false;
		}
	}
	
	
	/// <summary>
	/// プロセス: 装備品更新
	/// </summary>
	bool ProcessUpdateParts ()
	{
		bool done = false;
		
		// This waits until the parts finish loading, then attaches them with their info.
		if ( updateParts != null && updateParts.IsDone() ) {
			model.Attach(updateParts, updatePartsInfo);
			updateParts = null;
			updatePartsInfo = null;
			done = true;
			
			state = State.None;
			
			loadPartsCategory = AvatarInfo.PartsCategory.None;
			
			CharObject baseBody = GetBaseBodyObject();
			if ( baseBody != null ) {
				// The weapon type is read again from info after attaching, because the new parts
				// can change it.
				baseBody.SetWeaponType(info.GetWeaponType());
			}
		}
		
		return done;
	}
	
	
	/// <summary>
	/// プロセス: ロード処理
	/// </summary>
	bool ProcessLoad ()
	{
		// If model is null, isDone stays false and this keeps returning false on every poll.
		if ( !isDone ) {
			if ( model != null ) {
				isDone = model.IsLoadDone();
				if ( isDone ) {
					// The visibility chosen at load time is applied here. The default of false
					// leaves the avatar hidden once loading ends.
					SetVisible(isVisibleWithLoad);
					
					if ( isAddColliderWithLoad ) {
						AddDefaultBoxCollider();
					}
					
					CharObject baseBody = GetBaseBodyObject();
					if ( baseBody != null ) {
						baseBody.SetWeaponType(info.GetWeaponType());
					}
					
					isDone = true;
				}
			}
		}
		
		return isDone;
	}
	
	
	AvatarAnimation GetAvatarAnimation ()
	{
		// The component is added on first use and linked back to this avatar through
		// SetAvatarObject.
		AvatarAnimation anim = gameObj.GetComponent<AvatarAnimation>();
		if ( anim == null ) {
			anim = gameObj.AddComponent<AvatarAnimation>();
			anim.SetAvatarObject(this);
		}
		
		return anim;
	}
	
	
	public void DestroyAvatarAnimation ()
	{
		AvatarAnimation anim = gameObj.GetComponent<AvatarAnimation>();
		if ( anim != null ) {
			// Tweens running on the root are stopped before the component is destroyed.
			iTween.Stop(gameObj);
			GameObject.Destroy(anim);
		}
	}
}
