/*
 * Steps the character back from the monster, then ends the action. The destination comes from
 * "endPosition" or, without it, from 10% of the character-to-monster offset reversed. For example,
 * with the monster at (0,0,100) and the character at the origin, the end point is (0,0,-10). The
 * move starts after 0.3 seconds and takes 0.2 seconds. CompleteTween sets isEndMove, and the next
 * Update ends the action.
 */
using UnityEngine;
using Torteza.ea;
using AppDebug;

public class MatchActionBackStep : MatchActionBase
{
	private Vector3 endPos;
	private bool isEndMove = false;
	
	private double moveTime = 0.2;
	
	public MatchActionBackStep()
	{
	
	}
	
	public override void Start()
	{
		if ( this.charObj != null )
		{
			this.charObj.SetVisiblePlayerName( false );
		}

		if ( this.ContainsParam( "endPosition" ) )
		{
			this.endPos = GetParamVector3( "endPosition" );
		}
		else
		{
			Vector3 subPos = this.monsterObj.transform.localPosition - this.charRootGameObj.transform.localPosition;
			subPos = subPos * 0.1f * (-1);
			
			this.endPos = this.charRootGameObj.transform.localPosition + subPos;
		}

		iTween.MoveTo( this.charRootGameObj, iTween.Hash( "x", this.endPos.x, "y", this.endPos.y, "z", this.endPos.z,
															"time", moveTime, "islocal", true, "oncomplete", 
															"CompleteTween", "oncompletetarget", gameObject, "oncompleteparams", this, "delay", 0.3f ) );
		
		this.isEndMove = false;
		
	}
	
	public override void Update()
	{
		if ( this.isEndMove )
		{
			this.EndAction();
		}
	}
	
	public override void CompleteTween()
	{
		this.isEndMove = true;
	}
}
