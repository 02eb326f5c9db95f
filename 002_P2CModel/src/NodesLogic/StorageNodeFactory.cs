using System.Collections.Generic;
using P2CModel.NativeWrappers;

namespace P2CModel.NodesLogic
{
	/// <summary>
	/// Makes the node of a storage by its storage type, through the generator registered for it.
	/// A type that no generator serves gets a plain folder or file node.
	/// </summary>
	public class StorageNodeFactory
	{
		private Dictionary<string, IStorageNodeGenerator> generators = new Dictionary<string, IStorageNodeGenerator>();

		public void Register(IStorageNodeGenerator generator, params string[] storageTypes)
		{
			foreach (string storageType in storageTypes)
			{
				generators[storageType] = generator;
			}
		}

		public StorageNode CreateNode(string storageType, INode parent, StorageWrapper storage)
		{
			IStorageNodeGenerator generator;
			if (!generators.TryGetValue(storageType, out generator))
			{
				generator = generators[storage.VariantType == StorageVariantType.Folder ? "folder" : "file"];
			}
			return generator.CreateNode(parent, storage);
		}
	}
}
