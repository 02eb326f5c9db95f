using System;
using System.Collections.Generic;
using P2CModel.NativeWrappers;

namespace P2CModel.Tasks
{
	/// <summary>
	/// A task of the active case: its Id comes from the case, so the data it keeps there is its own
	/// across runs. Run sets the states around Execute.
	/// </summary>
	public abstract class BaseTask : ITask
	{
		protected delegate void StorageVisitor(StorageWrapper storage, string url);

		private int id;
		private TaskState taskState = TaskState.Waiting;
		private volatile bool stopping;

		protected BaseTask()
		{
			id = Model.Model.MainModel.ActiveCase.Provider.NewTaskId();
		}

		#region ITask Members

		public int Id
		{
			get { return id; }
		}

		public TaskState TaskState
		{
			get { return taskState; }
		}

		/// <summary>
		/// A failure is reported through the model and leaves the task Failed.
		/// </summary>
		public void Run()
		{
			try
			{
				SetTaskState(TaskState.Running);
				Execute();
				SetTaskState(stopping ? TaskState.Stopped : TaskState.Completed);
			}
			catch (Exception ex)
			{
				Model.Model.MainModel.OnProcessException(ex);
				SetTaskState(TaskState.Failed);
			}
		}

		public void Stop()
		{
			stopping = true;
		}

		public virtual void Dispose()
		{
			stopping = true;
		}

		#endregion

		protected bool Stopping
		{
			get { return stopping; }
		}

		protected abstract void Execute();

		protected virtual void SetTaskState(TaskState state)
		{
			taskState = state;
		}

		/// <summary>
		/// Visits the storage and every storage below it, depth first, until the task is stopped;
		/// the URL of a child is its parent's URL, a slash and its name, as the nodes build it. The
		/// storages opened on the way are disposed after their visit.
		/// </summary>
		protected void WalkStorages(StorageWrapper storage, string url, StorageVisitor visit)
		{
			WalkStorages(storage, url, visit, true);
		}

		/// <summary>
		/// Not deep, the storages right below are visited and not walked.
		/// </summary>
		protected void WalkStorages(StorageWrapper storage, string url, StorageVisitor visit, bool deep)
		{
			visit(storage, url);
			if (stopping || storage.VariantType != StorageVariantType.Folder)
			{
				return;
			}
			List<StorageWrapper> childs = new List<StorageWrapper>();
			try
			{
				using (EnumObserver observer = new EnumObserver())
				{
					observer.StorageFound += delegate(StorageWrapper child, ref bool continue_)
					{
						childs.Add(child);
						continue_ = !stopping;
					};
					storage.EnumStorages(observer);
				}
				foreach (StorageWrapper child in childs)
				{
					if (stopping)
					{
						break;
					}
					if (deep)
					{
						WalkStorages(child, url + "/" + child.Name, visit, true);
					}
					else
					{
						visit(child, url + "/" + child.Name);
					}
				}
			}
			finally
			{
				foreach (StorageWrapper child in childs)
				{
					child.Dispose();
				}
			}
		}
	}
}
