using System.Collections.Generic;
using System.Threading;

namespace P2CModel.Tasks
{
	/// <summary>
	/// The tasks of the model, each run on its own thread. A task stays in the pool once it ended,
	/// until it is deleted.
	/// </summary>
	public class TaskPool
	{
		private List<ITask> tasks = new List<ITask>();
		private Dictionary<ITask, Thread> threads = new Dictionary<ITask, Thread>();

		public void Add(ITask task)
		{
			Add(new ITask[] { task });
		}

		public void Add(ITask[] newTasks)
		{
			lock (tasks)
			{
				foreach (ITask task in newTasks)
				{
					Thread thread = new Thread(new ThreadStart(task.Run));
					thread.IsBackground = true;
					tasks.Add(task);
					threads.Add(task, thread);
					thread.Start();
				}
			}
		}

		/// <summary>
		/// Stops the task and waits for its thread to end, unless the task stops itself.
		/// </summary>
		public void Stop(ITask task)
		{
			Thread thread;
			lock (tasks)
			{
				threads.TryGetValue(task, out thread);
			}
			task.Stop();
			if (thread != null && thread != Thread.CurrentThread)
			{
				thread.Join();
			}
		}

		/// <summary>
		/// Stops the task, takes it out of the pool and disposes it.
		/// </summary>
		public void Delete(ITask task)
		{
			Stop(task);
			lock (tasks)
			{
				tasks.Remove(task);
				threads.Remove(task);
			}
			task.Dispose();
		}

		public ITask FindTaskByID(int id)
		{
			lock (tasks)
			{
				foreach (ITask task in tasks)
				{
					if (task.Id == id)
					{
						return task;
					}
				}
			}
			return null;
		}
	}
}
