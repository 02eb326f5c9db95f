using System;

namespace P2CModel.Tasks
{
	/// <summary>
	/// A task that the TaskPool runs on its own thread.
	/// </summary>
	public interface ITask : IDisposable
	{
		int Id { get; }
		TaskState TaskState { get; }
		/// <summary>
		/// The work of the task, on the thread the pool gives it.
		/// </summary>
		void Run();
		/// <summary>
		/// Asks the task to end; Run returns soon after.
		/// </summary>
		void Stop();
	}
}
