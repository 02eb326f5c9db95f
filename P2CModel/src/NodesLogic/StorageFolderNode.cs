using System;
using System.IO;
using System.Threading;
using P2CModel.NativeWrappers;
using P2CModel.Nodes.Storage;
using P2CModel.PluginContexts;
using UtilsLib.Generic;

namespace P2CModel.NodesLogic
{
	/// <summary>
	/// A storage whose children are the child storages that the engine enumerates.
	/// </summary>
	public class StorageFolderNode : StorageNode
	{
		/// <summary>
		/// The mount of this folder's content, shown among its children; null when none.
		/// </summary>
		private StorageWrapper virtualFolder;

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

		#region Virtual folder

		/// <summary>
		/// Mounts this folder's content through the plugin that detects it, as a virtual folder
		/// among its children, and re-reads the children. NotSupportedNativeException when no
		/// plugin detects it.
		/// </summary>
		public void MountVirtualFolder()
		{
			StorageWrapper mounted;
			using (UserContext context = new UserContext(Connection))
			{
				string pluginId = Connection.StorageProcessor.GetPluginIdSource(context, Storage.Path, (int)MountSourceType.Folder);
				mounted = Connection.StorageProcessor.MountSource(context, Storage.Path, (int)MountSourceType.Folder, pluginId);
			}
			lock (synchNodesReaded)
			{
				RemoveVirtualFolder();
				virtualFolder = mounted;
			}
			BeginReRead();
		}

		/// <summary>
		/// Unmounts the virtual folder; it leaves the children at the next re-read.
		/// </summary>
		public void RemoveVirtualFolder()
		{
			lock (synchNodesReaded)
			{
				if (virtualFolder != null)
				{
					virtualFolder.Dispose();
					virtualFolder = null;
				}
			}
		}

		/// <summary>
		/// Drops the children and reads them again on a pool thread.
		/// </summary>
		public void BeginReRead()
		{
			ThreadPool.QueueUserWorkItem(delegate(object state)
			{
				try
				{
					lock (synchNodesReaded)
					{
						DisposeChilds();
						Read();
					}
				}
				catch (Exception ex)
				{
					Model.Model.MainModel.OnProcessException(ex);
				}
			});
		}

		#endregion

		public override void Dispose()
		{
			base.Dispose();
			RemoveVirtualFolder();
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
					// the virtual folder's node joins the children the engine gave
					StorageFolderNode folder = storageNode as StorageFolderNode;
					if (folder != null && folder.virtualFolder != null)
					{
						bool continue_ = true;
						enumObserver_StorageFound(folder.virtualFolder.Clone(), ref continue_);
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
			/// Adds the nodes that the reading itself does not give (the base adds none) and gives
			/// the nodes read their index results.
			/// </summary>
			protected virtual void MergeIndexingAddMissingNodes()
			{
				P2CModel.Tasks.Storage.IndexingTask.MergeIndexResults(node);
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
