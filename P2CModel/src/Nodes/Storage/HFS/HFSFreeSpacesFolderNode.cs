/*
 * Shows HFS free space as a folder node, or as a grid of detected items when the storage type name
 * ends in 'Detected'. That flag is set once in the constructor and picks both the icon and whether
 * grid column headers are offered. The nested reader turns native progress buffers into text for
 * node.OnProgress. It shows either a processed-item count or a percentage.
 */
using System;
using System.Collections.Generic;
using P2CModel.NativeWrappers;
using System.Collections;
using UtilsLib.Native;
using P2CModel.Nodes.Parsers;
using P2CModel.NodesLogic;
using UtilsLib.PropertyUtils;
using P2CModel.Resources;
using P2CModel.Commands;
using UtilsLib.Grid;
using System.IO;

namespace P2CModel.Nodes.Storage.HFS
{
	[NodeType("FS")]
	[NodeType("HFS")]
	[NodeType("FreeSpace")]
	public class HFSFreeSpacesFolderNode : StorageFolderNode, IGridNode
	{
		private bool detectedItems;

		public class HFSFreeSpacesFolderNodeGenerator : IStorageNodeGenerator
		{
			public StorageNode CreateNode(INode parent, StorageWrapper storage)
			{
				return new HFSFreeSpacesFolderNode(parent, storage);
			}
		}

		static string[] propertiesNames = { "general_file_size", "block", "sector" };

		internal static List<string> propertiesColumnsNames;

		static HFSFreeSpacesFolderNode()
		{
			propertiesColumnsNames = new List<string>();
			foreach (string propName in propertiesNames)
				propertiesColumnsNames.Add(resourceManager.GetHeader("Properties.HFS." + propName));

		}

		public HFSFreeSpacesFolderNode(INode parent, StorageWrapper storage) : base(parent, storage)
		{
			// storageType comes from the base StorageNode; detected storages get the 'types' icon
			// and the HFS column headers.
			detectedItems = storageType.EndsWith("Detected");
		}

		protected override IReader CreateReader()
		{
			return new HFSFreeSpacesFolderNodeReader(this);
		}

		protected static string strFreeSpacesSearch = resourceManager.GetHeader("Nodes.FreeSpacesSearch");

		internal class HFSFreeSpacesFolderNodeReader : StorageFolderNodeReader
		{
			public HFSFreeSpacesFolderNodeReader(StorageNode storageNode) : base(storageNode)
			{
			}

			/// <summary>
			/// Buffer layout read here: one Int32 that is skipped, then two Int64 values taken as
			/// completed and total.
			/// </summary>
			protected override void enumObserver_ProgressExtended(byte[] buffer, ref bool continue_)
			{
				// Nothing is parsed or reported unless CanProgress returns true for this call.
				if (CanProgress(ref continue_))
					using (MemoryStream stream = new MemoryStream(buffer))
					{
						using (BinaryReader reader = new BinaryReader(stream))
						{
							reader.ReadInt32();
							long bytesCompleted = reader.ReadInt64();
							long bytesTotal = reader.ReadInt64();

							string[] progressData = null;

							// With a total of 0 no percentage can be computed, so the completed
							// count is shown with the processing-items label.
							if (bytesTotal == 0)
							{
								progressData = new string[] { StorageNode.strProcessingItems, string.Empty, bytesCompleted.ToString() };
							}
							else
							{
								// Computed in double and truncated by the cast, so 512 of 2048
								// gives 25 and 999 of 1000 gives 99.
								int percent = (int)(100.0 * bytesCompleted / bytesTotal);

								string percentStr = string.Format("{0} %", percent);

								progressData = new string[] { StorageNode.strProcessingProc, string.Empty, percentStr };
							}

							node.OnProgress(progressData);
						}
					}
			}
		}

		public override bool AllowVFM
		{
			get { return false; }
		}

		/// <summary>
		/// The same prefix the static constructor uses for the column headers.
		/// </summary>
		internal override string PropertyResourcePrefics
		{
			get { return "Properties.HFS."; }
		}

		internal override string DefaultPropertyCategory
		{
			get { return BaseContainerNode.resourceManager.GetHeader("Properties.Category.HFS"); }
		}

		public override string IconName
		{
			get
			{
				if (detectedItems)
					return "types";
				else
					return "filesystem_free";
			}
		}

		public ISortingValueCreator SortingValueCreator
		{
			get { return null; }
		}
		
		public IEnumerable<string> PropertiesColumnsNames
		{
			// Non-detected storages return null, so no grid columns are offered for them.
			get { return detectedItems ? propertiesColumnsNames : null; }
		}
	}
}
