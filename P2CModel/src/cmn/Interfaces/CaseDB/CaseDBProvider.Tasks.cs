using System.Collections.Generic;

namespace cmn.Interfaces.CaseDB
{
	/// <summary>
	/// The task data of the case: task ids and the items that tasks keep, under SyncTaskData.
	/// </summary>
	public partial class CaseDBProvider
	{
		/// <summary>
		/// An id that no task of the case had before.
		/// </summary>
		public int NewTaskId()
		{
			lock (syncTaskData)
			{
				data.LastTaskId++;
				return data.LastTaskId;
			}
		}

		/// <summary>
		/// Keeps the data of a task under the next id.
		/// </summary>
		public TaskData AddTaskData(int taskId, string taskData)
		{
			lock (syncTaskData)
			{
				TaskData item = new TaskData();
				item.Id = data.TaskData.Count == 0 ? 1 : data.TaskData[data.TaskData.Count - 1].Id + 1;
				item.TaskId = taskId;
				item.Data = taskData;
				data.TaskData.Add(item);
				return item;
			}
		}

		/// <summary>
		/// Hands the callback at most count items of the task whose id is above lastId, in id order.
		/// The items are taken under the lock and handed out after it, so the callback may take
		/// its time.
		/// </summary>
		public void GetTaskData(int taskId, int lastId, int count, TaskDataDelegate callback)
		{
			List<TaskData> items = new List<TaskData>();
			lock (syncTaskData)
			{
				foreach (TaskData item in data.TaskData)
				{
					if (items.Count >= count)
					{
						break;
					}
					if (item.TaskId == taskId && item.Id > lastId)
					{
						items.Add(item);
					}
				}
			}
			foreach (TaskData item in items)
			{
				callback(item);
			}
		}
	}

	public partial class CaseDBData
	{
		private int lastTaskId;
		private List<TaskData> taskData = new List<TaskData>();

		public int LastTaskId
		{
			get { return lastTaskId; }
			set { lastTaskId = value; }
		}

		public List<TaskData> TaskData
		{
			get { return taskData; }
			set { taskData = value; }
		}
	}
}
