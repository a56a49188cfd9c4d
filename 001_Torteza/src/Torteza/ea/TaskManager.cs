/*
 * Runs time-driven tasks once per Update. New tasks wait in a pending list until the next Update.
 * Then each live task counts down its delay, starts once, and gets a scaled progress tick every
 * frame. Tasks marked Killed get one OnKilling call and are removed after the pass, so the active
 * list is never changed while it is being enumerated.
 */
using System.Collections.Generic;

using UnityEngine;

namespace Torteza.ea
{
	public class TaskManager
	{
		private List<TaskInfo> taskList = new List<TaskInfo>();
		private List<TaskInfo> entrytask = new List<TaskInfo>();

		private List<TaskInfo> killTask = new List<TaskInfo>();

		private float timeScale = 1.0f;

		public TaskManager()
		{
		}
		
		public void Update()
		{
			foreach (TaskInfo task in entrytask)
			{
				taskList.Add(task);
			}
			entrytask.Clear();
			
			float dt = Time.deltaTime * timeScale;
			
			foreach (TaskInfo task in taskList)
			{
				if ( task.Killed)
				{
					killTask.Add(task);
					if (task.OnKilling != null)
					{
						task.OnKilling(task);
					}
				}
				else
				{
					
					// With a 0.5 delay and 0.2 per frame, the counts are 0.3, 0.1 and -0.1, so the
					// task starts on the third Update and the value is then held at 0.
					task.SleepTime -= dt;
					if (task.SleepTime <= 0.0f)
					{
						if (task.Started == false)
						{
							if (task.OnStart != null)
							{
								task.OnStart(task);
								// A negative sound id means no start sound, and the sound plays
								// only when OnStart is set.
								if((int)task.seID >= 0)
								{
									CntlAudio audio = CntlAudio.GetInstance();
									audio.playSe(task.seID, 1.5f);
								}
							}
							task.Started = true;
						}
						
						task.ElapsedTime += dt;

						task.DeltaTime = dt;
						if (task.OnProgress != null)
						{
							task.OnProgress(task);
						}
					}
					task.SleepTime = Mathf.Max(task.SleepTime, 0.0f);
				}
			}
			
			foreach (TaskInfo task in killTask)
			{
				taskList.Remove(task);
			}
			killTask.Clear();
		}
		
		public void Clear()
		{
			taskList.Clear();
			entrytask.Clear();
			killTask.Clear();
		}
		
		public TaskInfo Add()
		{
			return Add(0.0f);
		}
		
		public TaskInfo Add(float delay)
		{
			TaskInfo task = new TaskInfo();
			task.SleepTime = delay;
			entrytask.Add(task);
			return task;
		}
		
		public int Count
		{
			get
			{
				return taskList.Count +  entrytask.Count;
			}		
		}
		
		/// <summary>
		/// Only active tasks are marked, so pending ones survive; an immediate Update also moves
		/// them in and ticks them.
		/// </summary>
		public void KillAll(bool immediate = false)
		{
			foreach (TaskInfo task in taskList)
			{
				task.Killed = true;
			}
			
			if (immediate)
			{
				Update();
			}
		}
		
		public void SetTimeScale(float scale)
		{
			this.timeScale = scale;
		}
	}
}
