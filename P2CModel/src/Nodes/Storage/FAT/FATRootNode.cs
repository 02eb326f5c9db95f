/*
 * Root node of a FAT file system that reads its children through a file-counting reader and, on
 * system discs, adds an advanced smart-analyzer node. The reader sorts children with
 * FATFolderNode's rule. While merging indexing results, it asks the node whether a smart analyzer
 * applies; that answer is worked out once by probing for the Windows system registry hive path,
 * then cached. Grid sorting and columns come from FATFolderNode only when the parent is itself a
 * FAT root.
 */
using System.Collections.Generic;

using UtilsLib;
using UtilsLib.PropertyUtils;
using UtilsLib.Generic;

using Native = P2CModel.NativeWrappers;
using Model = P2CModel.Model;
using Nodes = P2CModel.NodesLogic;

using System.Collections;
using P2CModel.NodesLogic;
using P2CModel.NativeWrappers;
using P2CModel.Model;
using P2CModel.Nodes.Storage.NTFS;
using P2CModel.Nodes.Smart_Analyser;
using P2CModel.Nodes.Storage.FS;

namespace P2CModel.Nodes.Storage.FAT
{
	[NodeType("FAT")]
	[NodeType("FS")]
	public class FATRootNode : FileCounterNode, IGridNode, IHasSmartAnalyzerNode
	{
		
		public class FATRootNodeGenerator : IStorageNodeGenerator
		{
			public StorageNode CreateNode(INode parent, Native.StorageWrapper storage)
			{
				return new FATRootNode(parent, storage);
			}
		}

		internal class FATRootNodeReader : FileCounterNodeReader
		{
			public FATRootNodeReader(StorageNode storageNode)
				: base(storageNode)
			{ }

			protected override void SortNodes()
			{
				FATFolderNode.SortNodes(node.Nodes);
			}

			/// <summary>
			/// Builds a fresh Windows smart-analyzer node and merges indexing into it. Under the
			/// Nodes lock it then removes the first existing smart-analyzer child and adds the new
			/// one. Base merging runs afterwards in every case.
			/// </summary>
			protected override void MergeIndexingAddMissingNodes()
			{
				IHasSmartAnalyzerNode isaSupported = node as IHasSmartAnalyzerNode;
				AdvancedSaRootNode advSaRoot = null;
				if (isaSupported != null && isaSupported.HasSmartAnalyzer)
				{
					advSaRoot = new AdvancedSaRootNode(node, storageNode, AdvancedSaType.Windows);
					MergeIndexingWhileReading(advSaRoot);

					lock (node.Nodes)
					{
						foreach (INode n in node.Nodes)
						{
							if (n is AdvancedSaRootNode)
							{
								node.Nodes.Remove(n);
								// Leaving the loop right after Remove keeps the enumerator from
								// moving on over the changed collection.
								break;
							}
						}
						node.Nodes.Add(advSaRoot);
						node.OnInsert(advSaRoot);
					}
				}

				base.MergeIndexingAddMissingNodes();
			}
		}

		private ObjectRef<bool?> hasSmartAnalyzer = new ObjectRef<bool?>(null);

		public FATRootNode(INode parent, StorageWrapper storage)
			: base(parent, storage)
		{ }

		/// <summary>
		/// Null until first read. A node under a partition node is treated as having no smart
		/// analyzer; any other node asks IsSystemDisc.
		/// </summary>
		public bool HasSmartAnalyzer
		{
			get
			{
				lock (hasSmartAnalyzer)
				{
					if (!hasSmartAnalyzer.Value.HasValue)
					{
						if (Parent is FS_PartitionNode)
						{
							hasSmartAnalyzer.Value = false;
						}
						else
						{
							hasSmartAnalyzer.Value = IsSystemDisc();
						}
					}
				}
				return hasSmartAnalyzer.Value.Value;
			}
		}

		protected override IReader CreateReader()
		{
			return new FATRootNodeReader(this);
		}

		internal override string PropertyResourcePrefics
		{
			get { return "Properties.FAT."; }
		}

		internal override string DefaultPropertyCategory
		{
			get
			{
				return resourceManager.GetHeader("Properties.Category.FAT");
			}
		}

		public override string IconName
		{
			get
			{
				return "filesystem";
			}
		}

		#region IGridNode Members

		public ISortingValueCreator SortingValueCreator
		{
			get 
			{
				if (Parent is FATRootNode)
				{
					return FATFolderNode.sortingValueCreator;
				}
				return null;
			}
		}

		public IEnumerable<string> PropertiesColumnsNames
		{
			get 
			{
				if (Parent is FATRootNode)
				{
					return FATFolderNode.propertiesColumnsNames;
				}
				return null;
			}
		}

		#endregion

		public bool IsSystemDisc()
		{
			if (SARootNode.OpenNodeByPath(this, @"windows\system32\config\system", this) != null)
			{
				return true;
			}
			return false;
		}
	}
}
