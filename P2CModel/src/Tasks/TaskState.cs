namespace P2CModel.Tasks
{
	/// <summary>
	/// The states of a task in the TaskPool. tsFinished is the name the counters use for
	/// Completed.
	/// </summary>
	public enum TaskState
	{
		Waiting,
		Running,
		Completed,
		Failed,
		Stopped,
		tsFinished = Completed
	}

	public static class TaskStates
	{
		/// <summary>
		/// True once the task ended, whether it completed, failed or was stopped.
		/// </summary>
		public static bool IsFinished(TaskState state)
		{
			return state == TaskState.Completed || state == TaskState.Failed || state == TaskState.Stopped;
		}
	}
}
