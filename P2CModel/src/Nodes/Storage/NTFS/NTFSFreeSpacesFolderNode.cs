/*
 * Folder node for NTFS free space, tagged FS, NTFS and FreeSpace, read through a reader that
 * labels progress as a free-space search. A storage type ending in Detected switches it into a
 * detected-items mode, which changes the icon and exposes grid columns. Column headers and the
 * progress label are resolved once from resources in the static constructor.
 */
using System;
using System.Collections.Generic;

using UtilsLib;
using UtilsLib.PropertyUtils;

using Native = P2CModel.NativeWrappers;
using Nodes = P2CModel.NodesLogic;

using System.Collections;
using P2CModel.NodesLogic;
using P2CModel.NativeWrappers;
using P2CModel.Tasks;

namespace P2CModel.Nodes.Storage.NTFS
{
	
	[NodeType("FS")]
	[NodeType("NTFS")]
	[NodeType("FreeSpace")]
	public class NTFSFreeSpacesFolderNode : StorageFolderNode, IGridNode
	{
		private static string[] propertiesNames = new string[] 
		{
			"file_size",
			"cluster",
			"sector",
		};

		internal static List<string> propertiesColumnsNames;

		/// <summary>
		/// Each short name becomes a localized header under Properties.NTFS., kept in the same
		/// order as propertiesNames.
		/// </summary>
		static NTFSFreeSpacesFolderNode()
		{
			propertiesColumnsNames = new List<string>();
			strFreeSpacesSearch = StorageNode.resourceManager.GetHeader("Nodes.FreeSpacesSearch");
			foreach (string s in propertiesNames)
			{
				propertiesColumnsNames.Add(StorageNode.resourceManager.GetHeader("Properties.NTFS." + s));
			}
		}

		public class NTFSFreeSpacesFolderNodeGenerator : IStorageNodeGenerator
		{
			public StorageNode CreateNode(INode parent, Native.StorageWrapper storage)
			{
				return new NTFSFreeSpacesFolderNode(parent, storage);
			}
		}

		internal class NTFSFreeSpacesFolderNodeReader : StorageFolderNodeReader
		{
			public NTFSFreeSpacesFolderNodeReader(StorageNode storageNode)
				: base(storageNode)
			{ }

			/// <summary>
			/// With no known maximum, the raw count fills both value slots, the second still
			/// suffixed with %. Otherwise the count becomes a truncated percentage, so current 250
			/// of 1000 gives "25" and "25 %".
			/// </summary>
			protected override string[] CreateProgress(long current, long maximum)
			{
				if (maximum == 0)
				{
					return new string[] 
					{
						StorageNode.strProcessingItems,
						string.Format("{0}", current),
						string.Format("{0} %", current),
					};
				}
				else
				{
					return new string[] 
					{
						NTFSFreeSpacesFolderNode.strFreeSpacesSearch,
						string.Format("{0}", (int)(100D * current / maximum)),
						string.Format("{0} %", (int)(100D * current / maximum)),
					};
				}
			}
		}

		protected static string strFreeSpacesSearch;
		private bool detectedItems;

		public NTFSFreeSpacesFolderNode(INode parent, Native.StorageWrapper storage)
			:
			base(parent, storage)
		{
			// Set once at construction; it drives both the icon and whether grid columns are
			// returned.
			detectedItems = storageType.EndsWith("Detected");
		}

		protected override IReader CreateReader()
		{
			return new NTFSFreeSpacesFolderNodeReader(this);
		}

		public override bool AllowVFM
		{
			get { return false; }
		}

		internal override string PropertyResourcePrefics
		{
			get { return "Properties.NTFS."; }
		}

		internal override string DefaultPropertyCategory
		{
			get
			{
				return resourceManager.GetHeader("Properties.Category.NTFS");
			}
		}

		public override string IconName
		{
			get
			{
				if (detectedItems)
				{
					return "types";
				}
				return "filesystem_free";
			}
		}

		#region IGridNode Members

		public ISortingValueCreator SortingValueCreator
		{
			get 
			{
				return null;
			}
		}

		public IEnumerable<string> PropertiesColumnsNames
		{
			get 
			{
				// Outside detected-items mode no columns are offered, and SortingValueCreator is
				// always null.
				if (!detectedItems)
				{
					return null;
				}
				return propertiesColumnsNames;
			}
		}

		#endregion
	}
}
