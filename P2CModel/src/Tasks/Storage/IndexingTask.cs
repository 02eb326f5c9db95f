using System;
using System.Security.Cryptography;
using cmn.Interfaces.CaseDB;
using P2CModel.NativeWrappers;
using P2CModel.Nodes.Types;
using P2CModel.NodesLogic;

namespace P2CModel.Tasks.Storage
{
	/// <summary>
	/// Indexes (sorts) the files below the nodes of its IndexingOptions: each file with a data
	/// stream gets an IndexResult with its MD5 and its type, kept with the case, and the nodes
	/// already read get theirs.
	/// </summary>
	public class IndexingTask : BaseTask
	{
		private IndexingOptions options;
		private CaseDBProvider provider;
		private StreamDetectorManager detectorManager;

		public IndexingTask(IndexingOptions options)
		{
			this.options = options;
			provider = Model.Model.MainModel.ActiveCase.Provider;
		}

		protected override void Execute()
		{
			foreach (INode node in options.Nodes)
			{
				StorageNode storageNode = node as StorageNode;
				if (Stopping || storageNode == null || !storageNode.CanBeIndexed)
				{
					continue;
				}
				detectorManager = storageNode.Connection.StreamDetectorManager;
				using (StorageWrapper storage = storageNode.Storage.Clone())
				{
					WalkStorages(storage, storageNode.URL, new StorageVisitor(IndexStorage), options.DeepEnumerate);
				}
				MergeIndexResults(storageNode);
			}
		}

		private void IndexStorage(StorageWrapper storage, string url)
		{
			if (storage.VariantType != StorageVariantType.File)
			{
				return;
			}
			using (RandomStreamWrapper data = (RandomStreamWrapper)storage.OpenStream("binary_file", true))
			{
				if (data == null)
				{
					return;
				}
				IndexResult result = new IndexResult();
				result.Name = storage.Name;
				result.URL = url;
				result.Type = DetectType(data, storage.Name);
				data.Position = 0;
				using (MD5 md5 = MD5.Create())
				{
					byte[] buffer = new byte[65536];
					int read;
					while ((read = data.Read(buffer, 0, buffer.Length)) > 0)
					{
						md5.TransformBlock(buffer, 0, read, null, 0);
					}
					md5.TransformFinalBlock(buffer, 0, 0);
					result.MD5 = BitConverter.ToString(md5.Hash).Replace("-", "");
				}
				provider.SetIndexResult(result);
			}
		}

		/// <summary>
		/// The plugin of the first type that the engine detects in the content, else the
		/// extension of the name in lower case ("" when it has none).
		/// </summary>
		private string DetectType(RandomStreamWrapper data, string name)
		{
			foreach (int type in detectorManager.DetectStream(data))
			{
				StreamDetectorManager.MountPluginInfo info = detectorManager.TryGet(type);
				if (info != null)
				{
					return info.PluginName;
				}
			}
			int dot = name.LastIndexOf('.');
			return dot < 0 ? "" : name.Substring(dot + 1).ToLowerInvariant();
		}

		/// <summary>
		/// Sets the IndexResult that the case keeps (null when none) on the node and on each
		/// node read below it.
		/// </summary>
		public static void MergeIndexResults(INode node)
		{
			Model.Case activeCase = Model.Model.MainModel.ActiveCase;
			StorageNode storageNode = node as StorageNode;
			if (activeCase == null)
			{
				return;
			}
			if (storageNode != null)
			{
				storageNode.IndexResult = activeCase.Provider.GetIndexResult(storageNode.URL);
			}
			INodeCollection childs = new INodeCollection();
			lock (node.Nodes)
			{
				childs.AddRange(node.Nodes);
			}
			foreach (INode child in childs)
			{
				MergeIndexResults(child);
			}
		}

		/// <summary>
		/// Removes the index results of the nodes and of all below them from the case and from
		/// the nodes.
		/// </summary>
		public static void ClearIndexing(INodeCollection nodes)
		{
			foreach (INode node in nodes)
			{
				Model.Model.MainModel.ActiveCase.Provider.RemoveIndexResults(node.URL);
				MergeIndexResults(node);
			}
		}
	}
}
