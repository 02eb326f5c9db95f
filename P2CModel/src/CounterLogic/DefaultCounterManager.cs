/*
 * Keeps at most one storage computing task per manager in the main model's task pool. Starting
 * deletes any previous task from the pool and adds a fresh one. Stopping halts the task and
 * disposes it. Start and stop both lock on the instance, but the two status properties read the
 * task field without taking that lock.
 */
using P2CModel.Tasks;

namespace P2CModel.CounterLogic
{

	using Model = P2CModel.Model;

	public class DefaultCounterManager : ICounterManager
	{
		private P2CModel.Tasks.Storage.ComputingTask task;
		private NodesLogic.StorageNode storageNode;

		public DefaultCounterManager(NodesLogic.StorageNode storageNode)
		{
			this.storageNode = storageNode;
		}

		#region ICounterManager Members

		public bool ForceComputingCompleted
		{
			get
			{
				return task != null && task.TaskState == TaskState.tsFinished;
			}
		}

		public bool ForceComputingRunning
		{
			get 
			{
				return task != null && !TaskStates.IsFinished(task.TaskState);
			}
		}

		public void StartForceCompute()
		{
			lock (this)
			{
				if (task != null)
				{
					Model.Model.MainModel.TaskPool.Delete(task);
					task = null;
				}
				task = new Tasks.Storage.ComputingTask(storageNode);
				Model.Model.MainModel.TaskPool.Add(new ITask[] { task });
			}
		}

		public void StopForceCompute()
		{
			lock (this)
			{
				if (task != null)
				{
					Model.Model.MainModel.TaskPool.Stop(task);
					task.Dispose();
					task = null;
				}
			}
		}

		#endregion
	}
}
