/*
 * Builds FAT folder nodes and their grid. The first use of the type turns three property names
 * into column headers under "Properties.FAT.". Sorting uses the archive creator built for this
 * type, and SortNodes puts folders before files.
 */
using System.Collections.Generic;
using P2CModel.NativeWrappers;
using P2CModel.NodesLogic;
using P2CModel.Nodes.Storage.Archive;

namespace P2CModel.Nodes.Storage.FAT
{
	/// <summary>
	/// A folder of an FAT file system.
	/// </summary>
	[NodeType("FS")]
	[NodeType("FAT")]
	public class FATFolderNode : StorageFolderNode, IGridNode
	{
		public class FATFolderNodeGenerator : IStorageNodeGenerator
		{
			public StorageNode CreateNode(INode parent, StorageWrapper storage)
			{
				return new FATFolderNode(parent, storage);
			}
		}

		/// <summary>
		/// The order here is the column order. "file_size", for example, is looked up as
		/// "Properties.FAT.file_size".
		/// </summary>
		private static string[] propertiesNames = new string[] { "file_size", "creation_time", "modification_time" };
		internal static List<string> propertiesColumnsNames = new List<string>();
		/// <summary>
		/// This is the archive's sorting value creator, but built with this type.
		/// </summary>
		internal static ISortingValueCreator sortingValueCreator = new ArchiveSortingValueCreator(typeof(FATFolderNode));

		/// <summary>
		/// This runs once, before the static list is first read, so every node sees the full list.
		/// </summary>
		static FATFolderNode()
		{
			foreach (string name in propertiesNames)
			{
				propertiesColumnsNames.Add(resourceManager.GetHeader("Properties.FAT." + name));
			}
		}

		public FATFolderNode(INode parent, StorageWrapper storage)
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

		internal override string PropertyResourcePrefics
		{
			get { return "Properties.FAT."; }
		}

		internal override string DefaultPropertyCategory
		{
			// The header is looked up again on each read, not kept.
			get { return resourceManager.GetHeader("Properties.Category.FAT"); }
		}

		#region IGridNode Members

		public ISortingValueCreator SortingValueCreator
		{
			get { return sortingValueCreator; }
		}

		public IEnumerable<string> PropertiesColumnsNames
		{
			// This returns the shared list itself, so a change to it shows in every FAT folder.
			get { return propertiesColumnsNames; }
		}

		#endregion
	}
}
