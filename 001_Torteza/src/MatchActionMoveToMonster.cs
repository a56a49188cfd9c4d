/*
 * Dashes the character toward the monster and stops PLAYER_TO_MONSTER_LENGTH units short. For
 * example, with the monster at (0,0,500) and the character at the origin, the end point is
 * (0,0,400). Update counts motionTime down from 0.15 and then plays the dash-out motion. The
 * action ends only when that has happened and CompleteTween has marked the move finished,
 * whichever comes last.
 */
using UnityEngine;
using Torteza.ea;
using AppDebug;

public class MatchActionMoveToMonster : MatchActionBase
{
	private const int PLAYER_TO_MONSTER_LENGTH = 100;
	
	private Vector3 endPos;
	private bool isEndMotion = false;
	private bool isEndMove = false;
	
	private double motionTime = 0.15f;
	private double moveTime = 0.20f;
	
	public MatchActionMoveToMonster()
	{
		
	}
	
	public override void Start()
	{
		charObj.SetVisiblePlayerName( true );

		Vector3 subPos = monsterRootGameObj.transform.localPosition - charRootGameObj.transform.localPosition;
		charRootGameObj.transform.localRotation = Quaternion.LookRotation( subPos );
		charObj.PlayDash( 0.2f );
		this.endPos = monsterRootGameObj.transform.localPosition - ( subPos.normalized * PLAYER_TO_MONSTER_LENGTH);
		
		iTween.MoveTo( charRootGameObj, iTween.Hash( "x", this.endPos.x, "y", this.endPos.y, "z", this.endPos.z,
															"time", moveTime, "islocal", true, "oncomplete", 
															"CompleteTween", "oncompletetarget", gameObject, "oncompleteparams", this ) );
	
	}
	
	public override void Update()
	{
		if ( !this.isEndMotion )
		{
			if ( motionTime > 0 )
			{
				motionTime -= Time.deltaTime;
			}
			else
			{
				this.charObj.PlayDashOut();
				this.isEndMotion = true;
			}
		}
		
		if ( this.isEndMotion && this.isEndMove )
		{
			this.EndAction();
		}
	}
	
	public override void CompleteTween()
	{
		this.isEndMove = true;
	}
}
