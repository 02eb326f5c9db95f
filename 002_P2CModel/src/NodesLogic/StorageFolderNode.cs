using System;
using System.IO;
using P2CModel.NativeWrappers;
using UtilsLib.Generic;

namespace P2CModel.NodesLogic
{
	/// <summary>
	/// A storage whose children are the child storages that the engine enumerates.
	/// </summary>
	public class StorageFolderNode : StorageNode
	{
		public StorageFolderNode(INode parent, StorageWrapper storage)
			: base(parent, storage)
		{
		}

		public override bool IsContainer
		{
			get { return true; }
		}

		/// <summary>
		/// Whether a virtual folder may be mounted on this folder.
		/// </summary>
		public virtual bool AllowVFM
		{
			get { return true; }
		}

		protected override IReader CreateReader()
		{
			return new StorageFolderNodeReader(this);
		}

		/// <summary>
		/// Enumerates the child storages through an EnumObserver, makes each child through the
		/// StorageNodeFactory, sorts them, adds them and then merges the indexing results.
		/// </summary>
		internal class StorageFolderNodeReader : BaseContainerNodeReader
		{
			protected StorageNode storageNode;
			private INodeCollection readNodes = new INodeCollection();

			public StorageFolderNodeReader(StorageNode storageNode)
				: base(storageNode)
			{
				this.storageNode = storageNode;
			}

			protected override void ReadNodes()
			{
				try
				{
					using (EnumObserver enumObserver = new EnumObserver())
					{
						enumObserver.StorageFound += new StorageFoundDelegate(enumObserver_StorageFound);
						enumObserver.ProgressExtended += new ProgressExtendedDelegate(enumObserver_ProgressExtended);
						enumObserver.Finished += new FinishedDelegate(enumObserver_Finished);
						storageNode.Storage.EnumStorages(enumObserver);
					}
					lock (node.Nodes)
					{
						node.Nodes.AddRange(readNodes);
						SortNodes();
						node.OnAddedChilds(readNodes);
					}
				}
				catch
				{
					foreach (INode child in readNodes)
					{
						child.Dispose();
					}
					throw;
				}
				MergeIndexingAddMissingNodes();
			}

			private void enumObserver_StorageFound(StorageWrapper storage, ref bool continue_)
			{
				using (DisposeGuard<StorageWrapper> guard = new DisposeGuard<StorageWrapper>(storage))
				{
					StorageNode child = Model.Model.MainModel.StorageNodeFactory.CreateNode(storage.StorageType, node, storage);
					guard.Release();
					readNodes.Add(child);
				}
				continue_ = !node.IsDisposed;
			}

			/// <summary>
			/// False, and the enumeration told to stop, once the node is disposed.
			/// </summary>
			protected bool CanProgress(ref bool continue_)
			{
				if (node.IsDisposed)
				{
					continue_ = false;
					return false;
				}
				return true;
			}

			/// <summary>
			/// The buffer holds an Int32 stage, an Int64 current value and an Int64 maximum.
			/// </summary>
			protected virtual void enumObserver_ProgressExtended(byte[] buffer, ref bool continue_)
			{
				if (CanProgress(ref continue_))
				{
					using (MemoryStream ms = new MemoryStream(buffer))
					using (BinaryReader br = new BinaryReader(ms))
					{
						br.ReadInt32();
						long current = br.ReadInt64();
						long maximum = br.ReadInt64();
						node.OnProgress(CreateProgress(current, maximum));
					}
				}
			}

			protected virtual string[] CreateProgress(long current, long maximum)
			{
				if (maximum == 0)
				{
					return new string[] { StorageNode.strProcessingItems, "", current.ToString() };
				}
				int value = (int)(100D * current / maximum);
				return new string[] { StorageNode.strProcessingProc, value.ToString(), string.Format("{0} %", value) };
			}

			protected virtual void enumObserver_Finished(NativeStatus status)
			{
				if (status == NativeStatus.Failed)
				{
					System.Diagnostics.Trace.WriteLine("Reading failed: " + node.URL);
				}
			}

			/// <summary>
			/// Folders before files, each by name.
			/// </summary>
			protected virtual void SortNodes()
			{
				node.Nodes.Sort(CompareFoldersFirst);
			}

			internal static int CompareFoldersFirst(INode x, INode y)
			{
				StorageNode sx = x as StorageNode;
				StorageNode sy = y as StorageNode;
				bool fx = sx == null || sx.IsContainer;
				bool fy = sy == null || sy.IsContainer;
				if (fx != fy)
				{
					return fx ? -1 : 1;
				}
				return string.Compare(x.Name, y.Name, StringComparison.OrdinalIgnoreCase);
			}

			/// <summary>
			/// Adds the nodes that the reading itself does not give; the base adds none.
			/// </summary>
			protected virtual void MergeIndexingAddMissingNodes()
			{
			}

			/// <summary>
			/// Reads a node made apart from the enumeration, so it joins the tree complete.
			/// </summary>
			protected void MergeIndexingWhileReading(INode mergedNode)
			{
				mergedNode.Read();
			}
		}
	}
}
