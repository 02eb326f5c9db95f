/*
 * Builds archive folder nodes and their grid. The first use of the type turns three property names
 * into column headers under "Properties.Archive."; archive file nodes share that list. SortNodes
 * puts folders before files.
 */
using System.Collections.Generic;
using P2CModel.NativeWrappers;
using P2CModel.NodesLogic;

namespace P2CModel.Nodes.Storage.Archive
{
	/// <summary>
	/// A folder inside an archive. Its columns, sorting and child order serve the archive root
	/// too.
	/// </summary>
	[NodeType("Archive")]
	public class ArchiveFolderNode : StorageFolderNode, IGridNode
	{
		public class ArchiveFolderNodeGenerator : IStorageNodeGenerator
		{
			public StorageNode CreateNode(INode parent, StorageWrapper storage)
			{
				return new ArchiveFolderNode(parent, storage);
			}
		}

		/// <summary>
		/// The order here is the column order. Each name is joined to the prefix, so "archive_size"
		/// is looked up as "Properties.Archive.archive_size".
		/// </summary>
		private static string[] propertiesNames = new string[] { "archive_size", "archive_packed_size", "archive_modified" };
		internal static List<string> propertiesColumnsNames = new List<string>();
		internal static ISortingValueCreator sortingValueCreator = new ArchiveSortingValueCreator(typeof(ArchiveFolderNode));

		/// <summary>
		/// This runs once, before the type's static fields are first read, so the list is full
		/// before any node or ArchiveFileNode hands it out.
		/// </summary>
		static ArchiveFolderNode()
		{
			foreach (string name in propertiesNames)
			{
				propertiesColumnsNames.Add(resourceManager.GetHeader("Properties.Archive." + name));
			}
		}

		public ArchiveFolderNode(INode parent, StorageWrapper storage)
			: base(parent, storage)
		{
		}

		/// <summary>
		/// Folders before files, each by name.
		/// </summary>
		public static void SortNodes(INodeCollection nodes)
		{
			nodes.Sort(StorageFolderNodeReader.CompareFoldersFirst);
		}

		public override string IconName
		{
			get { return "archive_folder"; }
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
			// This returns the shared list itself, so a change to it changes the columns of every
			// archive folder and file.
			get { return propertiesColumnsNames; }
		}

		#endregion
	}
}
