/*
 * Serves as the base for battle actions run by an action controller. The controller's character,
 * monster and team objects are exposed through properties, and a parameter table is read through
 * typed getters that fall back to defaults. ChangeStartState arms the action. The first permitted
 * Execute binds the team's current boss model and calls Start. Later calls accumulate time and
 * call Update, or count down a WaitToEnd timer instead, until EndAction makes IsEnd true. Effects
 * are queued as tasks whose callbacks create an effect, kill the task after its animation length,
 * and destroy it together with any wrapper object.
 */
using System;
using System.Collections;
using UnityEngine;
using Gui;
using Torteza.ea;
using AppDebug;

public class MatchActionBase
{
	/// <summary>
	/// Subclasses read parameters only through the getters below. Each getter returns a default
	/// when this table is null or lacks the key.
	/// </summary>
	public Hashtable paramTable
    {
       protected get;
       set;
    }

    /// <summary>
    /// Execute ignores None and End. Only ChangeStartState moves the action to Start, and Execute
    /// then moves it to Update.
    /// </summary>
    private State state = State.None;
    
    private EaMatchBattleBaseActionController actionControl = null;
	
    /// <summary>
    /// These properties read through actionControl on every access, so SetActionControl must run
    /// before any of them or Execute is used.
    /// </summary>
    protected GameObject charRootGameObj
    {
		get { return actionControl.charRootGameObj; }
	}
	
	protected CharObject charObj
    {
		get { return actionControl.charObj; }
	}
	
	protected CharInfo charInfo
    {
		get { return actionControl.charInfo; }
	}
	
	protected GameObject monsterRootGameObj
	{
		get { return actionControl.monsterRootGameObj; }
	}
	
	protected MonsterObject monsterObj
    {
		get { return actionControl.monsterObj; }
	}
	
	protected int memberIndex
    {
		get { return actionControl.memberIndex; }
	}
	
	protected int teamNumber
    {
		get { return actionControl.teamNumber; }
	}

    protected GameObject gameObject
    {
        get { return actionControl.gameObject; }
    }

	protected EffectObject effectObj = null;

	/// <summary>
	/// Seconds since Start. It resets when the action starts and grows on each Update-state
	/// Execute, including frames spent in WaitToEnd.
	/// </summary>
	protected double deltaActionTime = 0;
	
	private bool isWaitCurrentPreset = false;
	private float waitTime = 0f;
	private bool isWaitToEnd = false;

    /// <summary>
    /// Holds the task most recently added by either AddEffect method. Any effect task's killing
    /// callback sets it back to null.
    /// </summary>
    protected TaskInfo taskInfo = null;
	
	/// <summary>
	/// Looks up the team data afresh on each access from the battle data singleton, by teamNumber.
	/// </summary>
	protected EaMatchTeamData teamData
	{
		get{
			EaMatchBattleData actionBattle = EaMatchBattleData.GetInstance();
			EaMatchTeamData teamData = actionBattle.GetTeamDataAtIndex( teamNumber );
			return teamData;
		}
	}


    protected EaMatchBattleTeamManager teamManager
    {
    	get
		{
			return teamData.BattleManager;
		}
	}

	private enum State
    {
        None,
        Start,
        Update,
        End
    }

	public virtual void Start()
	{
	
	}

    public virtual void Update()
    {

    }
    
    public virtual void CompleteTween()
	{
	
	}

	public virtual void UpdateValueTween( float value )
	{

	}

    public virtual void OnEnd()
    {
    
    }

	/// <summary>
	/// Ends immediately, without waiting for any pending WaitToEnd timer.
	/// </summary>
	public virtual void Stop()
	{
		EndAction();
	}

    public void SetActionControl( EaMatchBattleBaseActionController _actionControl )
    {
        actionControl = _actionControl;
    }

    public void ChangeStartState( bool _isWaitCurrentPreset )
    {
        this.state = State.Start;
        this.isWaitCurrentPreset = _isWaitCurrentPreset;
    }

    /// <summary>
    /// Advances the lifecycle once per call. In Start it may defer, and otherwise it starts the
    /// action. In Update it ticks either the end wait or the subclass.
    /// </summary>
    public void Execute(int presetIndex)
    {
        switch(state)
        {
            case State.Start:
                // When waiting on the current preset, any positive presetIndex keeps the action in
                // Start, so it retries on a later call. For example, index 2 defers and index 0
                // starts.
                if ( this.isWaitCurrentPreset && 0 < presetIndex )
                {
                    break;
                }
                
				EaMatchBattleData actionBattle = EaMatchBattleData.GetInstance();
				EaMatchTeamData teamData = actionBattle.GetTeamDataAtIndex( actionControl.teamNumber );
				// The boss model is bound before Start runs, so subclass Start code sees the
				// current monster.
				actionControl.SetMonsterObject( teamData.GetBossModelCurrent() );
				
				
                deltaActionTime = 0;
                // The state is set to Update before Start is called, so an EndAction inside Start
                // is not overwritten.
                state = State.Update;
                Start();
       
                break;

            case State.Update:
                deltaActionTime += Time.deltaTime;
            
                // While a WaitToEnd timer runs, the subclass Update is skipped entirely.
                if ( this.isWaitToEnd )
                {
                	UpdateWaitEnd();
                }
                else
                {
                	Update();
                }
                break;
        }
    }

    public bool IsEnd()
    {
        if( state == State.End )
        {
            return true; 
        }

        return false;
    }

    protected void EndAction()
    {
        state = State.End;
    }
    
    private void IsWaitCurrentPreset()
    {
	
	}
	
	protected void MoveToTween( MatchActionBase action, GameObject targetObj, Hashtable table )
	{
		actionControl.MoveToTween( action, targetObj, table, true );
	}

	protected void ValueToTween( MatchActionBase action, Hashtable table, bool useOnComplete = true )
	{
		actionControl.ValueToTween( action, table, useOnComplete );
	}

	/// <summary>
	/// Team index 0 counts as the player's own team.
	/// </summary>
	protected bool IsMyTeam()
	{
		if ( this.teamNumber == 0 )
		{
			return true;
		}
		return false;
	}


    /// <summary>
    /// Parses the value's ToString, so both a boxed 12 and the string "12" yield 12. An unparsable
    /// value, a missing key or a null table returns 0.
    /// </summary>
    protected int GetParamInt( string key )
    {
        if ( paramTable != null && paramTable.ContainsKey( key ) )
        {
            object tempParam = paramTable[ key ];
            int targetParam;
           if (   Int32.TryParse( tempParam.ToString(), out targetParam ) )
           {
                return targetParam;
           }
        }

        return 0;
    }

    /// <summary>
    /// The stored value must be a boxed TimeSpan, because the cast throws InvalidCastException for
    /// any other type.
    /// </summary>
    protected TimeSpan GetParamTimeSpan( string key )
    {
        if ( paramTable != null && paramTable.ContainsKey( key ) )
        {
            object tempParam = paramTable[ key ];
            TimeSpan targetParam = ( TimeSpan )tempParam;
            return targetParam;
        }

        return TimeSpan.Zero;
    }
    
         /// <summary>
         /// Returns 0 for a missing key, which AttackMyself reads as the boss having no HP left.
         /// </summary>
         protected long GetParamLong( string key )
    {
        if ( paramTable != null && paramTable.ContainsKey( key ) )
        {
            object tempParam = paramTable[ key ];
            long targetParam;
            if(	 long.TryParse( tempParam.ToString(), out targetParam ) )
            {
                return targetParam;
            }
        }

        return 0;
    }
    
	  protected float GetParamFloat( string key )
	  {
		   if ( paramTable != null && paramTable.ContainsKey( key ) )
		   {
			   object tempParam = paramTable[ key ];
			   float targetParam;
			   if(	 float.TryParse( tempParam.ToString(), out targetParam ) )
			   {
				   return targetParam;
			   }
		   }
           
           return 0;
       }

    /// <summary>
    /// Returns string.Empty for a missing key or null table, and the value's ToString otherwise.
    /// </summary>
    protected string GetParamString( string key )
    {
        if ( paramTable != null && paramTable.ContainsKey( key ) )
        {
            return paramTable[ key ].ToString();
        }
        
        return string.Empty;
    }

    /// <summary>
    /// bool.TryParse accepts "true" or "false" in any letter case. Anything else returns false.
    /// </summary>
    protected bool GetParamBool( string key )
    {
       if ( paramTable != null && paramTable.ContainsKey( key ) )
       {
           object tempParam = paramTable[ key ];
           bool targetParam;
           if(	bool.TryParse( tempParam.ToString(), out targetParam ) )
           {
              return targetParam;
           }
       }

        return false;
    }

    /// <summary>
    /// Like the TimeSpan getter, this requires a boxed Vector3 and falls back to Vector3.zero.
    /// </summary>
    protected Vector3 GetParamVector3( string key )
    {
       if ( paramTable != null && paramTable.ContainsKey( key ) )
       {
           object tempParam = paramTable[ key ];
           Vector3 targetParam = ( Vector3 )tempParam;
           return targetParam;
       }

        return Vector3.zero;
    }

    protected object GetParamObject( string key )
    {
       if ( paramTable != null && paramTable.ContainsKey( key ) )
       {
           return paramTable[ key ];
       }
       return null;
    }        

	protected bool ContainsParam( string key )
	{
		if(paramTable != null)
		{
			return paramTable.ContainsKey(key);
		}
		return false;
	}

	/// <summary>
	/// Does nothing without a task manager. Otherwise it queues a task whose start callback creates
	/// the named effect on usedGameObj. A positive sleepTime delays it, and zero or a negative
	/// value leaves the task's default.
	/// </summary>
	protected void AddEffectByName(GameObject usedGameObj ,  string effectName , float sleepTime = 0f )
	{
		if ( actionControl.taskManager == null )
		{
			return ;
		}
        taskInfo = actionControl.taskManager.Add();
		if ( taskInfo != null )
		{	
			taskInfo.UserDataTable.Add( "usedGameObj" , usedGameObj );
			taskInfo.UserDataTable.Add( "effectName" , effectName );
			taskInfo.OnStart    = this.OnStartNameEffectToTarget;
			taskInfo.OnProgress = this.OnProcessActionEffect;
			taskInfo.OnKilling  =	this.OnKillingActionEffect;
			
			if ( sleepTime > 0f )
			{
			  taskInfo.SleepTime = sleepTime;
			}
		}
	}

    /// <summary>
    /// The start callback is chosen by target. The player variant is used when usedGameObj is the
    /// character's own object, and the monster variant is used when a monster is bound. With
    /// neither, no callbacks are assigned here.
    /// </summary>
    protected void AddEffectByActionConfig(GameObject usedGameObj ,  ActionConfig ac , string effectName ,  float sleepTime = 0f , GameObject targetGameObj = null)
    {
        if ( actionControl.taskManager == null )
		{
			return ;
		}
        taskInfo = actionControl.taskManager.Add();
        if ( taskInfo != null )
		{	
            taskInfo.UserDataTable.Add( "usedGameObj" , usedGameObj );
            taskInfo.UserDataTable.Add( "actionConfig" , ac );
            taskInfo.UserDataTable.Add( "effectName" , effectName );
            if ( targetGameObj != null )
            {
                taskInfo.UserDataTable.Add( "targetGameObj" , targetGameObj ); 
            }
            if ( actionControl.charObj != null && usedGameObj == actionControl.charObj.obj )
            {
                taskInfo.OnStart    = this.OnStartActionEffectToPlayer;
                taskInfo.OnProgress = this.OnProcessActionEffect;
                taskInfo.OnKilling  =	this.OnKillingActionEffect;
            }
            else if ( actionControl.monsterObj != null )
            {
                taskInfo.OnStart    = this.OnStartActionEffectToMonster;
                taskInfo.OnProgress = this.OnProcessActionEffect;
                taskInfo.OnKilling  =	this.OnKillingActionEffect;
            }

			if ( sleepTime > 0f )
			{
			  taskInfo.SleepTime = sleepTime;
			}
		}
    }
    
    /// <summary>
    /// Kills the task if no effect asset is loaded. Otherwise it creates the effect, attaches it to
    /// the target with its local transform reset, and stores it in UserData.
    /// </summary>
    private void OnStartNameEffectToTarget( TaskInfo info )
	{
        EffectObject effect = null;
        GameObject targetGameObj = info.UserDataTable[ "usedGameObj" ] as GameObject;
        string effectName = info.UserDataTable[ "effectName" ] as string;
        
		float effectSpeed = 1.0f;
        
		Torteza.ea.EffectAsset asset = GameVariables.effectAsset;
		if ( asset == null )
		 {
		 	info.Killed = true;
     		return;
		 }

        if ( targetGameObj )
        {
            effect = asset.Create( effectName );
            if ( effect != null )
            {
                // エフェクトを生成
                effect.Obj.transform.position = targetGameObj.transform.position;
                effect.Obj.transform.rotation = targetGameObj.transform.rotation;
                effect.Obj.transform.parent = targetGameObj.transform;

                //エフェクトの親を設定すると小さくなる場合があるのでスケールを１にする
                effect.Obj.transform.localPosition = Vector3.zero;
                effect.Obj.transform.localRotation = Quaternion.identity;
                effect.Obj.transform.localScale = Vector3.one;

            }
        }
        // エフェクトを格納し終了
        info.UserData = effect;

        // "animeTime" is recorded only when the effect has a clip. Without it,
        // OnProcessActionEffect kills the task on its first progress call. For example, a
        // 1.5-second clip at speed 1 gives 1.5.
        if ( effect != null && effect.Obj.animation.clip )
		{
	
			foreach ( AnimationState ani in effect.Obj.animation )
			{
				ani.speed = effectSpeed;
			}

			float aniTime = effect.Obj.animation.clip.length / effectSpeed;
			info.UserDataTable.Add( "animeTime" , aniTime );
        }
        
    }

    /// <summary>
    /// Places player-side effects by name prefix. "effect_a_" names are parented to a wrapper
    /// chosen by a further prefix, and "effect_s_" names use a cast wrapper. Names with neither
    /// prefix keep the target's world pose without a parent. createScale is fixed at 1, so the
    /// scale checks always pass.
    /// </summary>
    private void OnStartActionEffectToPlayer(TaskInfo info)
    {
        EffectObject effect = null;
        GameObject targetGameObj = info.UserDataTable[ "usedGameObj" ] as GameObject;
        string effectName = info.UserDataTable[ "effectName" ] as string;
        ActionConfig ac = info.UserDataTable[ "actionConfig" ] as ActionConfig;
        float effectSpeed = 1.0f;
        float createScale = 1.0f;
        GameObject monsterGameObj = null;
        if ( info.UserDataTable.ContainsKey( "targetGameObj" ) )
        {
            monsterGameObj = info.UserDataTable[ "targetGameObj" ] as GameObject;
        }
        
		Torteza.ea.EffectAsset asset = GameVariables.effectAsset;
		if ( asset == null )
		 {
		 	info.Killed = true;
     		return;
		 }

        if ( targetGameObj )
        {
            effect = asset.Create( effectName );
            if ( effect != null )
            {
                // エフェクトを生成
                GameObject tempHorming = null;
                effect.Obj.transform.position = targetGameObj.transform.position;
                effect.Obj.transform.rotation = targetGameObj.transform.rotation;
                if ( effectName.StartsWith( "effect_a_" ) )
                {
                    effect.Obj.transform.parent = targetGameObj.transform;
                    if ( 0.0f < createScale )
                    {
                        GameObject tempWrapper;
                        WeaponObject weaponObj = charObj.GetWeaponObject();
                        if ( effectName.StartsWith( "effect_a_0" ) )
                        {
							tempWrapper = AbilityInfo.createCastEffectWrapper("effectW0", targetGameObj.transform, createScale, weaponObj );
							effect.Obj.transform.parent = tempWrapper.transform;
                        }
                        else if ( effectName.StartsWith( "effect_a_11" ) )
                        {
							tempWrapper = AbilityInfo.createCastEffectWrapperR("effectW1", weaponObj.transform.parent, createScale, weaponObj );
							effect.Obj.transform.parent = tempWrapper.transform;
								

                        }
                        else if ( effectName.StartsWith( "effect_a_12" ) )
                        {
							tempWrapper = AbilityInfo.createImpactEffectWrapperR("effectW2", charObj.obj.transform, ac, weaponObj );
							effect.Obj.transform.parent = tempWrapper.transform;								
							tempHorming = tempWrapper;
                        }
                    }
                    //エフェクトの親を設定すると小さくなる場合があるのでスケールを１にする


                    effect.Obj.transform.localPosition = Vector3.zero;
                    effect.Obj.transform.localRotation = Quaternion.identity;
                    effect.Obj.transform.localScale = Vector3.one;
                }
                else if ( effectName.StartsWith( "effect_s_" ) )
                {
                    effect.Obj.transform.parent = targetGameObj.transform;
                    if ( 0.0f < createScale )
                    {
                        GameObject wrapper= AbilityInfo.createCastEffectWrapperA("effectWA", targetGameObj.transform, createScale );
                        effect.Obj.transform.parent = wrapper.transform;
                        
                        tempHorming = wrapper;
                    }

                    effect.Obj.transform.localPosition = Vector3.zero;
                    effect.Obj.transform.localRotation = Quaternion.identity;
                    effect.Obj.transform.localScale = Vector3.one;
                }
                
                // Only the "effect_a_12" and "effect_s_" wrappers are turned, to face a point 50
                // units above the target monster's position.
                if ( monsterGameObj != null && tempHorming != null )
                {
					Vector3 subPos = monsterGameObj.transform.position;
					subPos.y += 50.0f;
                    
					tempHorming.transform.LookAt( subPos );
				}

            }
        }
        // エフェクトを格納し終了
        info.UserData = effect;
        
        if ( effect != null && effect.Obj.animation.clip )
		{
			foreach ( AnimationState ani in effect.Obj.animation )
			{
				ani.speed = effectSpeed;
			}

			float aniTime = effect.Obj.animation.clip.length / effectSpeed;
			info.UserDataTable.Add( "animeTime" , aniTime );
        }
    }

    /// <summary>
    /// Places an effect at the target, then shifts it relative to the target's axes using the
    /// monster's TouchNull render bounds. For example, with extents (40,60,20), x is random in
    /// [-10,10], z is 12, and y is 30 only for names containing "effect_h_0001".
    /// </summary>
    private void OnStartActionEffectToMonster(TaskInfo info)
    {
		EffectObject effect = null;
        GameObject targetGameObj = info.UserDataTable[ "usedGameObj" ] as GameObject;
        string effectName = info.UserDataTable[ "effectName" ] as string;
        ActionConfig ac = info.UserDataTable[ "actionConfig" ] as ActionConfig;
        
		float effectSpeed = 1.0f;
        
		Torteza.ea.EffectAsset asset = GameVariables.effectAsset;
		if ( asset == null )
		 {
			 Log.Warning("effect none!!");
		 	info.Killed = true;
     		return;
		 }
        if ( targetGameObj )
        {
            effect = asset.Create( effectName );
            if ( effect != null )
            {
                // エフェクトを生成
                effect.Obj.transform.position = targetGameObj.transform.position;
                effect.Obj.transform.rotation = targetGameObj.transform.rotation;

				if ( monsterObj != null && monsterObj.TouchNull != null && monsterObj.TouchNull.renderer != null )
				{
					Bounds renderBounds = monsterObj.TouchNull.renderer.bounds;
					
					effect.Obj.transform.Translate( new Vector3( UnityEngine.Random.Range( -renderBounds.extents.x * 0.25f, renderBounds.extents.x * 0.25f ), effectName.Contains( "effect_h_0001" ) ? renderBounds.extents.y * 0.5f : 0.0f, renderBounds.extents.z * 0.6f ), targetGameObj.transform );
				}
            }
        }
        else
        {
            AppDebug.Log.Warning("Target Null!");
        }
        
        if ( effect != null && effect.Obj.animation.clip )
		{
			foreach ( AnimationState ani in effect.Obj.animation )
			{
				ani.speed = effectSpeed;
			}

			float aniTime = effect.Obj.animation.clip.length / effectSpeed;
			info.UserDataTable.Add( "animeTime" , aniTime );
        }
        // エフェクトを格納し終了
        info.UserData = effect;
    }
    
    /// <summary>
    /// Kills the task when it has no recorded animation time, no effect, or once ElapsedTime
    /// reaches the animation time.
    /// </summary>
    private void OnProcessActionEffect(TaskInfo info)
	{
		// エフェクト取得
		EffectObject effect = info.UserData as EffectObject;
		
		if ( !info.UserDataTable.Contains( "animeTime" ) )
		{
			info.Killed = true;
     		return;
		}
		
		float animeTime = float.Parse( info.UserDataTable[ "animeTime" ].ToString() );

		if ( effect != null )
		{
			if ( info.ElapsedTime >= animeTime )
			{ 
				info.Killed = true;
		     	return;
			}
		}
		else
		{
			info.Killed = true;
		    return;
		}
	}

	/// <summary>
	/// Wrappers named "effectW..." were created for this effect by the start callbacks, so they are
	/// destroyed along with it. The shared taskInfo field is cleared whichever task is being
	/// killed.
	/// </summary>
	private void OnKillingActionEffect(TaskInfo info)
	{
		// エフェクト取得
		EffectObject effect = info.UserData as EffectObject;
		if ( effect != null )
		{
			if ( effect.Obj != null && effect.Obj.transform.parent != null 
                        && effect.Obj.transform.parent.gameObject.name.StartsWith("effectW")
				)
			{
				GameObject.Destroy(effect.Obj.transform.parent.gameObject);
			}
			effect.Destroy();
		}
		info.UserData = null;
		taskInfo = null;
	}

	/// <summary>
	/// Makes Execute call UpdateWaitEnd instead of Update. For example, 0.6 ends the action about
	/// 0.6 seconds later.
	/// </summary>
	protected void WaitToEnd( float time )
	{
		isWaitToEnd = true;
		waitTime = time;
	}

	protected void UpdateWaitEnd()
	{
		waitTime -= Time.deltaTime;
		
		if ( waitTime <= 0f )
		{
			EndAction();
			isWaitToEnd = false;
			waitTime = 0f;
		}
	}
	
	/// <summary>
	/// Lifts the screen point by 120 pixels scaled to the view height against a 960 baseline. For
	/// example, ViewHeight 1920 adds 240.
	/// </summary>
	protected Vector3 GetMonsterDamagePosition( Camera _camera, Vector3 _targetPosition )
	{
		Vector3 retVector3 = _camera.WorldToScreenPoint(_targetPosition);
		retVector3.y += 120 * (LayoutManager.GetInstance().ViewHeight / 960f);
		
		return retVector3;
	}
}
