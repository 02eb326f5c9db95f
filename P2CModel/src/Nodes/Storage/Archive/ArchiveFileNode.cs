/*
 * Makes archive file nodes through its nested generator and gives them the same grid columns as
 * archive folders, since the header list is ArchiveFolderNode's own, while sorting uses a creator
 * built for this type.
 */
using System.Collections.Generic;
using P2CModel.NativeWrappers;
using P2CModel.NodesLogic;

namespace P2CModel.Nodes.Storage.Archive
{
	/// <summary>
	/// A file inside an archive; it sorts after the archive's folders.
	/// </summary>
	[NodeType("Archive")]
	public class ArchiveFileNode : DetectingFileNode, IGridNode
	{
		public class ArchiveFileNodeGenerator : IStorageNodeGenerator
		{
			public StorageNode CreateNode(INode parent, StorageWrapper storage)
			{
				return new ArchiveFileNode(parent, storage);
			}
		}

		/// <summary>
		/// One creator is shared by every archive file node, and it is built with this type, not
		/// the folder type.
		/// </summary>
		internal static ISortingValueCreator sortingValueCreator = new ArchiveSortingValueCreator(typeof(ArchiveFileNode));

		public ArchiveFileNode(INode parent, StorageWrapper storage)
			: base(parent, storage)
		{
		}

		internal override string PropertyResourcePrefics
		{
			get { return "Properties.Archive."; }
		}

		#region IGridNode Members

		public ISortingValueCreator SortingValueCreator
		{
			get { return sortingValueCreator; }
		}

		public IEnumerable<string> PropertiesColumnsNames
		{
			// Reading this field runs ArchiveFolderNode's static constructor first, so the list is
			// filled before it is returned.
			get { return ArchiveFolderNode.propertiesColumnsNames; }
		}

		#endregion
	}
}
