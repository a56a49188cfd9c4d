/*
 * Runs a state machine keyed by T, where each state has optional start, process and end actions.
 * Change records the next state with an optional delay, and Process, called each frame, performs
 * the switch and runs the actions.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Torteza.Scene
{
	public class ProcessStateTransition<T>
	{
		public T Current{ get; private set; }
		public T Next{ get; private set; }

		private double waitProcessTime;
		
		/// <summary>
		/// Makes the very first Process call run the starting state's start action.
		/// </summary>
		private bool CallFirst;
		private Dictionary<T, Delegates> ProcessList;					//!< 状態一覧

		public ProcessStateTransition()
		{
			this.Current = default(T);
			this.Next = default(T);
			this.ProcessList = new Dictionary<T, Delegates>();
			this.CallFirst = true;
		}
		
		public void Add( T state ,Action start ,Action process ,Action end = null )
		{
			// Registering the same state again replaces its actions.
			ProcessList[state] = new Delegates(start,process,end);
		}
		public void Add( T state ,Action process)
		{
			ProcessList[state] = new Delegates(null,process,null);
		}
		
		/// <summary>
		/// Succeeds only when the current state is registered; the target state itself is not
		/// checked.
		/// </summary>
		public bool Change( T state , double _waitTime = 0.0f )
		{
			Delegates del = null;
			if( this.ProcessList.TryGetValue(Current,out del) )
			{
				waitProcessTime = _waitTime;
				this.Next = state;
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// 状態の実行管理
		/// </summary>
		public void Process()
		{
			// A pending delay is counted down by frame time, and no action runs until it reaches
			// zero.
			if( waitProcessTime > 0.0f )
			{
				waitProcessTime -= Time.deltaTime;
				if ( waitProcessTime < 0.0f )
				{
					waitProcessTime = 0.0f;
				}
				return;
			}
			
			Delegates del = null;
			// On a switch the new state's start runs first, then its process in the same call.
			if( this.Next.Equals(this.Current) == false )
			{
				this.Current = this.Next;
				if( this.ProcessList.TryGetValue( Current , out del ) )
				{
					del.OnStart ();
				}
				this.CallFirst	= false;
			}
			else
			{
				this.ProcessList.TryGetValue( Current , out del );
			}

			if( del != null )
			{
				if ( CallFirst == true )
				{
					del.OnStart ();
					CallFirst = false;
				}
				del.OnProcess();
				
				// End runs only when Change was called during this call's start or process, and it
				// runs before any delay.
				if( this.Next.Equals(this.Current) == false )
				{
					del.OnEnd();
				}
			}
		}
		
		/// <summary>
		/// Each action is optional, and a null one is skipped.
		/// </summary>
		private class Delegates{
			private Action Start;
			private Action Process;
			private Action End;
			
			public Delegates( Action start , Action process , Action end ){
				this.Start = start;
				this.Process = process;
				this.End = end;
			}
			
			public void OnStart(){
				if( this.Start != null){
					this.Start();
				}
			}
			public void OnProcess(){
				if( this.Process != null){
					this.Process();
				}
			}
			public void OnEnd(){
				if( this.End != null ){
					this.End();
				}
			}
		}
	}
}
