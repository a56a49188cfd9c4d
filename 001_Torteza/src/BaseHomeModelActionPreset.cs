/*
 * Builds one home-screen model behaviour from JSON. Parse maps the "action" string to an action
 * subclass, and each subclass reads its own keys after the shared position, rotation and scale.
 * Binding a controller with SetHomeModelController initializes the action: it puts the avatar at
 * the parsed transform and plays idle. Repeated Executre calls first start the action and
 * afterwards advance it. Sleep stores the avatar's position and freezes movement; Restart puts the
 * avatar back and resumes. All forwarding requires both an action and a bound controller.
 */
using System;

using UnityEngine;
using Torteza.ea;

/// <summary>
/// ホーム画面モデルのアクションプリセット情報
/// </summary>
public class BaseHomeModelActionPreset
{

	public enum Type
	{
		AttackRoop,
	}

	/// <summary>
	/// アクション用インスタンス
	/// </summary>
	private BaseAction action;
	/// <summary>
	/// Null until SetHomeModelController. While it is null, Executre, Restart, Sleep and Cancel do
	/// nothing.
	/// </summary>
	private BaseHomeModelController ctrl;

	/// <summary>
	/// コンストラクタ
	/// </summary>
	public BaseHomeModelActionPreset(JSONObject jObj)
	{
		Parse(jObj);
	}

	/// <summary>
	/// 指定したModelControllerでInstance作成
	/// </summary>
	public void SetHomeModelController(BaseHomeModelController _ctrl)
	{
		this.ctrl = _ctrl;
		if(this.action != null)
		{
			// Initialize immediately moves the avatar and plays idle, so it relies on Parse having
			// run, which the constructor ensures.
			this.action.controller = ctrl;
			this.action.Initialize();
		}
	}
	
	/// <summary>
	/// パース
	/// </summary>
	private void Parse(JSONObject jObj)
	{
		JSONObjectWrapper _wrap = new JSONObjectWrapper(jObj);

		// 実行するアクションを作成
		if(_wrap.ContainsKey("action"))
		{
			string _actionName = _wrap.GetString("action");
			// Matching is exact and case-sensitive. Any other name, like a missing key, falls back
			// to StandAction.
			switch(_actionName)
			{
				case "dash":
					this.action = new DashAction();
					break;
					
				case "attack":
					// 攻撃
					this.action = new AttackAction();
					break;
					
				case "byby":
					// 礼
					this.action = new BybyAction();
					break;

				case "walk":
					this.action = new WalkAction();
					break;
					
				case "stand":
				default:
					this.action = new StandAction();
					break;
			}
		}
		else
		{
			this.action = new StandAction();
		}

		// アクションに情報を引き回し
		if(this.action != null)
		{
			// Parse is virtual, so each subclass reads its own extra keys after the shared
			// transform.
			this.action.Parse(_wrap);
		}
	}

	/// <summary>
	/// Called repeatedly, as the deltaTime-based actions expect. The first call starts the action
	/// and sets IsStarted, so Start and per-call Executre never run in the same call.
	/// </summary>
	public void Executre()
	{
		// アニメーションを実行
		if(this.action != null && this.ctrl != null)
		{
			// アクションが開始されていなければ開始命令
			if(!this.action.IsStarted)
			{
				this.action.Start();
				this.action.IsStarted = true;
			}
			else
			{
				this.action.Executre();
			}
		}
	}
	
	public void Restart()
	{
		if(this.action != null && this.ctrl != null)
		{
			this.action.Restart();
		}
	}
	
	public void Sleep()
	{
		if(this.action != null && this.ctrl != null)
		{
			this.action.Sleep();
		}
	}
	
	public void Cancel()
	{
		if(this.action != null && this.ctrl != null)
		{
			this.action.Cancel();
		}
	}

	/// <summary>
	/// アニメーションインターフェース
	/// </summary>
	protected class BaseAction
	{
		// 動作のController
		public BaseHomeModelController controller;
		// 実行済みフラグ
		public bool IsStarted = false;
		
		/// <summary>
		/// Missing axes inside a present section default to 0.
		/// </summary>
		protected Vector3 initPosition;
		protected Vector3 initRotation;
		protected Vector3 initScale;
		
		/// <summary>
		/// Where Restart returns the avatar. It begins as initPosition only when a position section
		/// exists (otherwise zero), and each Sleep overwrites it.
		/// </summary>
		protected Vector3 sleepLocalPosition;
		
		/// <summary>
		/// ActionParamのパース
		/// </summary>
		public virtual void Parse(JSONObjectWrapper wrap)
		{
			// 初期位置を記憶
			JSONObjectWrapper _posWrap = wrap.GetJsonWrapper("position");
			// A missing scale section leaves scale at one.
			this.initPosition = Vector3.zero;
			if(_posWrap != null)
			{
				this.initPosition = new Vector3(_posWrap.GetFloat("x",0) , _posWrap.GetFloat("y",0), _posWrap.GetFloat("z",0));
				this.sleepLocalPosition = this.initPosition;
			}
			
			// 初期回転を記憶
			JSONObjectWrapper _rotWrap = wrap.GetJsonWrapper("rotation");
			this.initRotation = Vector3.zero;
			if(_rotWrap != null)
			{
				this.initRotation = new Vector3(_rotWrap.GetFloat("x",0) , _rotWrap.GetFloat("y",0), _rotWrap.GetFloat("z",0));
			}
			
			// 初期スケールを記憶
			JSONObjectWrapper _scaWrap = wrap.GetJsonWrapper("scale");
			this.initScale = Vector3.one;
			if(_scaWrap != null)
			{
				// If a scale section exists, any axis it omits becomes 0, not 1.
				this.initScale = new Vector3(_scaWrap.GetFloat("x",0) , _scaWrap.GetFloat("y",0), _scaWrap.GetFloat("z",0));
			}
		}
		
		/// <summary>
		/// 初期化
		/// </summary>
		public virtual void Initialize()
		{
			// 初期化
			InitializeLocalTransform();
			
			// デフォルトのアクションを設定
			controller.PlayIdling(0);
		}
		
		/// <summary>
		/// アクションが開始タイミング
		/// </summary>
		public virtual void Start()
		{
		}
		
		/// <summary>
		/// アクションの実行タイミング
		/// </summary>
		public virtual void Executre()
		{
		}

		/// <summary>
		/// アクションのリスタート
		/// </summary>
		public virtual void Restart()
		{
			// 位置情報を初期化
			AvatarObject _avatar = this.controller.GetAvatarObject();
			// Reached only through the wrapper, which has already checked that the controller is
			// set.
			if(_avatar != null)
			{
				_avatar.SetLocalPosition(this.sleepLocalPosition);
			}
		}
		
		/// <summary>
		/// スリープモード
		/// </summary>
		public virtual void Sleep()
		{
			// 位置情報を記録
			AvatarObject _avatar = GetAvatarObject();
			if(_avatar != null)
			{
				// Stored so a later Restart resumes from where the avatar stood, not from
				// initPosition.
				this.sleepLocalPosition = _avatar.GetLocalPosition();
			}
		}
		
		/// <summary>
		/// 初期化された状態に初期化
		/// </summary>
		public virtual void Cancel()
		{
		}

		/// <summary>
		/// TransformをInit設定を初期化
		/// </summary>
		protected void InitializeLocalTransform()
		{
			// 初期化
			AvatarObject _avatar = GetAvatarObject();
			_avatar.SetLocalPosition(this.initPosition);
			_avatar.SetLocalRotationEuler(this.initRotation);
			_avatar.SetLocalScale(this.initScale);

		}

		/// <summary>
		/// AvatarObjectの取得
		/// </summary>
		protected AvatarObject GetAvatarObject()
		{
			if(this.controller != null)
			{
				return this.controller.GetAvatarObject();
			}
			return null;
		}

		/// <summary>
		/// 自分のLocalPositionを取得
		/// </summary>
		protected Vector3 GetCurrentLocalPosition()
		{
			AvatarObject _avatar = GetAvatarObject();
			if(_avatar != null)
			{
				// Falls back to zero when there is no controller or avatar.
				return _avatar.gameObj.transform.localPosition;
			}
			return Vector3.zero;
		}
	}

	/// <summary>
	/// StandAction
	/// </summary>
	protected class StandAction : BaseAction 
	{
		public override void Parse(JSONObjectWrapper wrap)
		{
			base.Parse(wrap);
		}
		
		public override void Start()
		{
			base.Start();
			// Start and Restart both just replay idle, so a stand action never changes the pose by
			// itself.
			base.controller.PlayIdling(0);
		}

		public override void Restart()
		{
			base.Restart();
			base.controller.PlayIdling(0);
		}
	}

	/// <summary>
	/// AttackAction
	/// </summary>
	protected class AttackAction : BaseAction
	{
		/// <summary>
		/// Motion name the controller returned for the attack it started. Executre polls it and
		/// starts a new attack once that motion stops, which makes the attack loop.
		/// </summary>
		private string attackAction = string.Empty;

		public override void Parse(JSONObjectWrapper wrap)
		{
			base.Parse(wrap);
		}
		
		public override void Start()
		{
			base.Start();
			this.PlayAttack();
		}
		
		public override void Executre()
		{
			// モーション再生可能？
			AvatarObject _avatar = this.controller.GetAvatarObject();
			if(!_avatar.IsPlayingByMotionName(attackAction))
			{
				this.PlayAttack();
			}
		}

		/// <summary>
		/// 攻撃モーション再生
		/// </summary>
		private void PlayAttack()
		{
			// 武器を再度表示
			AvatarObject _avatar = this.GetAvatarObject();
			// The weapon is shown again before every attack.
			_avatar.SetVisibleWeapon(true);
			
			if(this.controller != null)
			{
				attackAction = this.controller.PlayAttack();
			}
		}
	}

	/// <summary>
	/// DashAction
	/// </summary>
	protected class DashAction : BaseAction 
	{
		/// <summary>
		/// 移動後の位置
		/// </summary>
		protected Vector3 toPosition;

		public override void Parse(JSONObjectWrapper wrap)
		{
			base.Parse(wrap);
			
			// Defaults to initPosition, so without toPosition the dash target is the starting
			// point.
			this.toPosition = this.initPosition;
			
			// 移動後の位置
			if(wrap.ContainsKey("toPosition"))
			{
				JSONObjectWrapper _toWrap = wrap.GetJsonWrapper("toPosition");
				if(_toWrap != null)
				{
					this.toPosition = new Vector3(_toWrap.GetFloat("x",0) , _toWrap.GetFloat("y",0), _toWrap.GetFloat("z",0));
				}
			}
		}
		
		public override void Start()
		{
			base.Start();
			// Start and each repeat pass 5, and Restart passes 2. OnEndDash is the completion
			// callback that keeps the dash looping.
			base.controller.PlayDashTo(this.toPosition, 5, OnEndDash);
		}

		public override void Restart()
		{
			base.Restart();
			base.controller.PlayDashTo(this.toPosition, 2, OnEndDash);
		}

		public override void Sleep()
		{
			base.Sleep();
			
			// フォーカス中のダッシュ中は位置情報を初期化
			AvatarObject _avatar = base.controller.GetAvatarObject();
			if(_avatar != null)
			{
				_avatar.StopMotion(CharObject.Motions.Dash);
				// Stops the dash motion and any iTween on the avatar root so the avatar halts
				// where it stands. base.Sleep has already recorded that spot.
				iTween.Stop(_avatar.GetRootGameObject());
			}
		}
		
		public void OnEndDash()
		{
			// ダッシュ終了（場所を初期化してまた新しくジャンプ）
			this.InitializeLocalTransform();
			// Each finished dash resets the avatar to the initial transform and dashes again, so
			// the loop never ends on its own.
			this.controller.PlayDashTo(this.toPosition, 5, OnEndDash);
		}

		/// <summary>
		/// Nothing happens per call; the completion callback drives the loop.
		/// </summary>
		public override void Executre()
		{
		}
	}

	/// <summary>
	/// BybyAction
	/// </summary>
	protected class BybyAction : BaseAction
	{
		private const float DEFAULT_SPAN_TIME = 10f;

		private float spanTime = DEFAULT_SPAN_TIME;
		private float waitTime;

		private bool isSleep = false;

		public override void Parse(JSONObjectWrapper wrap)
		{
			base.Parse(wrap);
			
			if(wrap.ContainsKey("spanTime"))
			{
				this.spanTime = wrap.GetFloat("spanTime", DEFAULT_SPAN_TIME);
			}
		}
		
		public override void Start()
		{
			base.Start();
			this.controller.PlayByby();
			// The first bow plays at Start and the next after spanTime seconds (10 by default).
			this.waitTime = this.spanTime;
		}

		public override void Restart()
		{
			base.Restart();
			this.isSleep = false;
			// Restart resumes bowing, but only after a full span, with no immediate bow.
			this.waitTime = this.spanTime;
		}

		public override void Sleep()
		{
			base.Sleep();
			this.isSleep = true;
		}
		
		public override void Cancel()
		{
		}
		
		public override void Executre()
		{
			// スリープ中なら実行停止
			if(this.isSleep)
			{
				return;
			}
			
			// 一定界有時間ごとにBybyを行う
			if(this.waitTime > 0)
			{
				// Counts down by deltaTime. The bow fires on the first call where waitTime is at
				// or below 0, so the gap is spanTime plus up to one frame.
				this.waitTime -= Time.deltaTime;
			}
			else
			{
				// Bybyモーションをプレイ
				this.controller.PlayByby();
				this.waitTime = this.spanTime;
			}
		}
	}
	
	/// <summary>
	/// WalkAction
	/// </summary>
	protected class WalkAction : BaseAction
	{
		private const float STOP_TIME = 5f;
		private const float MOVE_DEFAULT_TIME = 2f;
		private const float MOVE_DEFAULT_LENGHT = 20f;
		
		// 動作State
		private enum State
		{
			None,
			Move,
			Stop,
			Sleep,
		}

		// 再生時間計算変数
		private float moveLength = MOVE_DEFAULT_LENGHT;
		/// <summary>
		/// Walk duration scales with distance at 2 seconds per 20 units.
		/// </summary>
		private float moveTime = MOVE_DEFAULT_TIME;
		
		// 移動先情報
		private Vector3 toPosition = Vector3.zero;
		
		// 実際のアクション
		private State currentState;
		/// <summary>
		/// State held when Sleep arrived, which Restart restores.
		/// </summary>
		private State beforeState;
		
		// 動作タイミング測定用
		private float waitTime;
		private float moveWorkTime;

		public override void Parse(JSONObjectWrapper wrap)
		{
			base.Parse(wrap);
			
			// 移動量を取得
			if(wrap.ContainsKey("moveLength"))
			{
				this.moveLength = wrap.GetFloat("moveLength", MOVE_DEFAULT_LENGHT);
				// Example: moveLength 30 gives 2 × (30/20) = 3 seconds per walk.
				this.moveTime = MOVE_DEFAULT_TIME * (this.moveLength / MOVE_DEFAULT_LENGHT);
			}
		}

		public override void Start()
		{
			base.Start();
			// デフォルトのアクションを設定
			controller.PlayIdling(0);
			// The first walk begins after 2 seconds of idling, because Executre counts waitTime
			// down before acting on Stop.
			this.waitTime = MOVE_DEFAULT_TIME;
			this.currentState = State.Stop;
		}
		
		public override void Restart()
		{
			base.Restart();
			
			// 以前のステート復元
			switch(this.beforeState)
			{
				case State.Move:
					// Resumes the interrupted walk toward the same target, using the time that was
					// left when it went to sleep.
					ToMove(this.moveWorkTime);
					break;
				
				case State.Stop:
					ToStop();
					break;
				// A sleep before Start (state None) restores nothing, and the action stays in
				// Sleep.
				default:
					break;
			}
		}
		
		public override void Sleep()
		{
			base.Sleep();
			ToSleep();
		}
		
		public override void Cancel()
		{
			// 動作をキャンセルしてStopを入れる
			this.waitTime = 3f;
			this.controller.StopWalk();
			this.currentState = State.Stop;
		}

		public override void Executre()
		{
			// 待ち時間？
			if(this.waitTime > 0)
			{
				this.waitTime -= Time.deltaTime;
				// While waiting, nothing else advances, including moveWorkTime.
				return;
			}
			else
			{
				// 移動中なら時間を待ち
				if(this.moveWorkTime > 0)
				{
					// Remaining walk time, clamped at zero. Restart uses it to finish an
					// interrupted walk.
					this.moveWorkTime -= Time.deltaTime;
					if(this.moveWorkTime < 0)
					{
						this.moveWorkTime = 0;
					}
				}
			}
			
			switch(this.currentState)
			{
				case State.Move:
					// While moving, only the controller's OnEndMove callback changes the state.
					break;
				
				case State.Stop:
					// The wait has run out, so a new target is chosen at once.
					ToRandomMove();
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// ランダム方向に移動
		/// </summary>
		private void ToRandomMove()
		{
			Vector3 _vec = new Vector3(this.moveLength, 0, 0);
			// A random angle in degrees, converted to radians. The target lies on a circle of
			// radius moveLength around initPosition in the X-Z plane. For example, 90° with length
			// 20 gives initPosition + (0, 0, 20).
			float _rad = UnityEngine.Random.Range(0.0f, 360f);
			float _roote = _rad * Mathf.PI / 180f;
			float _rootCos = Mathf.Cos(_roote) * this.moveLength;
			float _rootSin = Mathf.Sin(_roote) * this.moveLength;

			Vector3 _initPos = this.initPosition;
			// Measured from initPosition, not from the current spot, so the model always stays
			// within moveLength of home.
			this.toPosition = new Vector3(_initPos.x + _rootCos, _initPos.y, _initPos.z + _rootSin);

			this.moveWorkTime = this.moveTime;
			
			// 目標に向かって移動
			this.controller.PlayWalkTo(this.toPosition, this.moveWorkTime, OnEndMove);
			// ステート変更
			this.currentState = State.Move;
		}
		
		/// <summary>
		/// 目標地点へ移動する
		/// </summary>
		private void ToMove(float time)
		{
			// 目標地点に向かい移動する
			this.controller.PlayWalkTo(this.toPosition, time, OnEndMove);
			// ステート変更
			this.currentState = State.Move;
		}
		
		/// <summary>
		/// アクションを止める
		/// </summary>
		private void ToStop()
		{
			// 移動停止
			this.controller.StopWalk();
			// アイドリング
			controller.PlayIdling(0);
			// ステート変更
			this.currentState = State.Stop;
		}
		
		/// <summary>
		/// アクション終了
		/// </summary>
		private void ToSleep()
		{
			AvatarObject _avatar = controller.GetAvatarObject();
			if(_avatar != null)
			{
				_avatar.StopMotion(CharObject.Motions.Walk);
				// Halts the walk motion and the movement tween where the avatar stands.
				iTween.Stop(_avatar.GetRootGameObject());
			}
			
			// Stored before the overwrite so Restart knows what to resume.
			this.beforeState = this.currentState;
			this.currentState = State.Sleep;
		}
		
		/// <summary>
		/// 移動終了
		/// </summary>
		private void OnEndMove()
		{
			// 待ちタイミングの設定
			this.waitTime = STOP_TIME;
			
			// 停止状態に移行
			this.ToStop();
		}
	}
	
}
