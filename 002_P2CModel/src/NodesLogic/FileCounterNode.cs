using P2CModel.NativeWrappers;

namespace P2CModel.NodesLogic
{
	/// <summary>
	/// A file system root, whose files and their sizes are counted below it.
	/// </summary>
	public class FileCounterNode : StorageFolderNode
	{
		public FileCounterNode(INode parent, StorageWrapper storage)
			: base(parent, storage)
		{
		}

		protected override IReader CreateReader()
		{
			return new FileCounterNodeReader(this);
		}

		internal class FileCounterNodeReader : StorageFolderNodeReader
		{
			public FileCounterNodeReader(StorageNode storageNode)
				: base(storageNode)
			{
			}
		}
	}
}
