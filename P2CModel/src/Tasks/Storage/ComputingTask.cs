using P2CModel.NativeWrappers;
using P2CModel.NodesLogic;

namespace P2CModel.Tasks.Storage
{
	/// <summary>
	/// Counts the files below a storage node and their total size; a counter node shows them as
	/// its properties once the count is complete.
	/// </summary>
	public class ComputingTask : BaseTask
	{
		private StorageNode storageNode;
		private int filesCount;
		private long filesSize;

		public ComputingTask(StorageNode storageNode)
		{
			this.storageNode = storageNode;
		}

		protected override void Execute()
		{
			filesCount = 0;
			filesSize = 0;
			WalkStorages(storageNode.Storage, storageNode.URL, new StorageVisitor(CountStorage));
			FileCounterNode counterNode = storageNode as FileCounterNode;
			if (!Stopping && counterNode != null)
			{
				counterNode.ShowCounters(filesCount, filesSize);
			}
		}

		/// <summary>
		/// A file's size is the length of its data stream.
		/// </summary>
		private void CountStorage(StorageWrapper storage, string url)
		{
			if (storage.VariantType != StorageVariantType.File)
			{
				return;
			}
			filesCount++;
			using (StreamWrapper data = storage.OpenStream("binary_file", false))
			{
				if (data != null)
				{
					filesSize += data.Length;
				}
			}
		}
	}
}
