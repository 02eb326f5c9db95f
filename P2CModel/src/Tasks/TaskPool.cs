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
		private Dictionary<ITask, Thread> threads = new Dictionary<ITask, Thread>();

		public void Add(ITask task)
		{
			Add(new ITask[] { task });
		}

		public void Add(ITask[] newTasks)
		{
			lock (threads)
			{
				foreach (ITask task in newTasks)
				{
					Thread thread = new Thread(new ThreadStart(task.Run));
					thread.IsBackground = true;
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
			lock (threads)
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
			lock (threads)
			{
				threads.Remove(task);
			}
			task.Dispose();
		}

		public ITask FindTaskByID(int id)
		{
			lock (threads)
			{
				foreach (ITask task in threads.Keys)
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
