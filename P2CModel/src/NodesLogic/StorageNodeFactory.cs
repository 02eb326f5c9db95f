using System;
using System.Collections.Generic;
using P2CModel.NativeWrappers;

namespace P2CModel.NodesLogic
{
	public delegate void InitNodeDelegate(StorageNode node, string url);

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
			return GetGenerator(storageType, storage).CreateNode(parent, storage);
		}

		private IStorageNodeGenerator GetGenerator(string storageType, StorageWrapper storage)
		{
			IStorageNodeGenerator generator;
			if (!generators.TryGetValue(storageType, out generator))
			{
				generator = generators[storage.VariantType == StorageVariantType.Folder ? "Folder" : "File"];
			}
			return generator;
		}

		/// <summary>
		/// Makes the nodes of the storages that a URL names, from the mount point's root storage
		/// down to storage ("case:/ev/root/.../last"), each the parent of the next, into nodesChain.
		/// Each node owns a storage of its own (the last one a copy of storage); the first one is
		/// set up by initFirst with its URL. A node made by a chain generator is read once it
		/// stands in the chain.
		/// </summary>
		public void CreateNodesChain(List<IDisposable> objectsToDispose, List<StorageNode> nodesChain,
			InitNodeDelegate initFirst, StorageWrapper storage, string url)
		{
			string[] parts = url.Split('?')[0].Split('/');
			StorageNode node = null;
			for (int i = 2; i < parts.Length; i++)
			{
				StorageWrapper nodeStorage;
				if (i == parts.Length - 1)
				{
					nodeStorage = storage.Clone();
				}
				else if (node == null)
				{
					List<IDisposable> opened;
					nodeStorage = URLNavigator.OpenStorageByURL(string.Join("/", parts, 0, i + 1), out opened);
					objectsToDispose.AddRange(opened);
				}
				else
				{
					nodeStorage = node.Storage.OpenStorage(parts[i]);
				}
				IStorageNodeGeneratorForChain chainGenerator = GetGenerator(nodeStorage.StorageType, nodeStorage) as IStorageNodeGeneratorForChain;
				StorageNode child = chainGenerator != null
					? chainGenerator.CreateNodeForChain(node, nodeStorage)
					: CreateNode(nodeStorage.StorageType, node, nodeStorage);
				if (node == null)
				{
					initFirst(child, string.Join("/", parts, 0, i + 1));
				}
				if (chainGenerator != null)
				{
					child.Read();
				}
				nodesChain.Add(child);
				node = child;
			}
		}
	}
}
