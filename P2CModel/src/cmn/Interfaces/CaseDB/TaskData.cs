namespace cmn.Interfaces.CaseDB
{
	/// <summary>
	/// Receives one TaskData of a walk over the task data.
	/// </summary>
	public delegate void TaskDataDelegate(object taskData);

	/// <summary>
	/// One item of data that a task keeps with the case (a search keeps a result). Ids grow in the
	/// order the items are added.
	/// </summary>
	public class TaskData
	{
		private int id;
		private int taskId;
		private string data;

		public int Id
		{
			get { return id; }
			set { id = value; }
		}

		public int TaskId
		{
			get { return taskId; }
			set { taskId = value; }
		}

		public string Data
		{
			get { return data; }
			set { data = value; }
		}
	}
}
