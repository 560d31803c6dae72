using System;
using System.Collections;
using UnityEngine;

namespace Core
{
	/// <summary>
	/// Runs coroutines as tasks on one persistent object, so they outlive the scene that started
	/// them and can be stopped or checked for completion from anywhere.
	/// </summary>
	public class TaskManager : MonoBehaviour
	{
		private static TaskManager s_Instance;

		public static TaskManager Instance
		{
			get
			{
				if (s_Instance == null)
				{
					GameObject go = new GameObject("TaskManager");
					DontDestroyOnLoad(go);
					s_Instance = go.AddComponent<TaskManager>();
				}
				return s_Instance;
			}
		}

		/// <summary>
		/// The task starts running at once; Start only adds the completion callback.
		/// </summary>
		public Task CreateTask(IEnumerator routine)
		{
			Task task = new Task(this, routine);
			task.Start();
			return task;
		}

		public class Task
		{
			private readonly TaskManager m_Owner;
			private readonly IEnumerator m_Routine;
			private Coroutine m_Coroutine;
			private Action m_OnComplete;
			private bool m_Running;

			public bool Complete { get; private set; }

			public Task(TaskManager owner, IEnumerator routine)
			{
				m_Owner = owner;
				m_Routine = routine;
			}

			/// <summary>
			/// Runs the task if it isn't running (a stopped task resumes) and sets the callback for
			/// its end, calling it at once if the task has already ended.
			/// </summary>
			public void Start(Action onComplete = null)
			{
				if (onComplete != null)
				{
					m_OnComplete = onComplete;
				}
				if (Complete)
				{
					if (onComplete != null)
					{
						onComplete();
					}
					return;
				}
				if (!m_Running)
				{
					m_Running = true;
					m_Coroutine = m_Owner.StartCoroutine(Run());
				}
			}

			/// <summary>
			/// A stopped task never completes and its callback never runs.
			/// </summary>
			public void Stop()
			{
				m_Running = false;
				if (m_Coroutine != null && m_Owner != null)
				{
					m_Owner.StopCoroutine(m_Coroutine);
				}
			}

			private IEnumerator Run()
			{
				while (m_Running && m_Routine.MoveNext())
				{
					yield return m_Routine.Current;
				}
				if (!m_Running)
				{
					yield break;
				}
				m_Running = false;
				Complete = true;
				if (m_OnComplete != null)
				{
					m_OnComplete();
				}
			}
		}
	}
}
