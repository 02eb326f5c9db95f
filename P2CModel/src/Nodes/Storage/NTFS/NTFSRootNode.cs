/*
 * Root node of an NTFS file system. Its reader reports deleted-file processing in two stages,
 * traces the start and end of a deleted-file search and, on system discs, adds an advanced
 * smart-analyzer node. Progress arrives either as plain counts or as an extended binary buffer;
 * both become a three-string array of label, value and display text passed to OnProgress.
 * Smart-analyzer availability is computed once and cached, and MFT-related properties are moved
 * into their own categories. Grid sorting and columns come from NTFSFolderNode only under an NTFS
 * root parent.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Text;

using UtilsLib;
using UtilsLib.Generic;
using UtilsLib.PropertyUtils;

using Native = P2CModel.NativeWrappers;
using Model = P2CModel.Model;
using Nodes = P2CModel.NodesLogic;

using P2CModel.NodesLogic;
using P2CModel.NativeWrappers;
using P2CModel.Model;
using System.Collections.Generic;
using P2CModel.Nodes.Smart_Analyser;
using P2CModel.Nodes.Storage.FS;

namespace P2CModel.Nodes.Storage.NTFS
{
	[NodeType("FS")]
	[NodeType("NTFS")]
	public class NTFSRootNode : FileCounterNode, IGridNode, IHasSmartAnalyzerNode
	{

		public class NTFSRootNodeGenerator : IStorageNodeGenerator
		{
			
			public StorageNode CreateNode(INode parent, Native.StorageWrapper storage)
			{
				return new NTFSRootNode(parent, storage);
			}
		}

		internal static string strDeletedProcessingProc;
		internal static string strRecoveringFoldersStructProc;
		internal static string strMftZoneCategory;
		internal static string strMftCategory;
		/// <summary>
		/// Static, so one flag is shared by every NTFS root reader in the process. One search's
		/// start line suppresses another's until some reader's finish handler clears it.
		/// </summary>
		internal static bool fSearchDeletedFilesTaskStarted = false;

		/// <summary>
		/// Maps raw MFT property names to localized category headers; CreatePropertySpec consults
		/// it for every property.
		/// </summary>
		static NTFSRootNode()
		{
			strDeletedProcessingProc = StorageNode.resourceManager.GetHeader("Nodes.DeletedProcessingProc");
			strRecoveringFoldersStructProc = StorageNode.resourceManager.GetHeader("Nodes.RecoveringFoldersStructProc");
			strMftZoneCategory = StorageNode.resourceManager.GetHeader("Properties.NTFS.mft_zone_category");
			strMftCategory = StorageNode.resourceManager.GetHeader("Properties.NTFS.mft_category");
			categoriesMap = new Dictionary<string, string>();
			categoriesMap.Add("mft_zone_start", strMftZoneCategory);
			categoriesMap.Add("mft_zone_end", strMftZoneCategory);
			categoriesMap.Add("byte_per_mft", strMftCategory);
			categoriesMap.Add("cluster_per_mft", strMftCategory);
			categoriesMap.Add("mft_cluster", strMftCategory);
			categoriesMap.Add("mft_data_length", strMftCategory);
			categoriesMap.Add("mft_mirror_cluster", strMftCategory);
			categoriesMap.Add("mft_number", strMftCategory);
		}

		internal class NTFSRootNodeReader : FileCounterNodeReader
		{
			public NTFSRootNodeReader(StorageNode storageNode)
				: base(storageNode)
			{
			}

			protected override void SortNodes()
			{
				NTFSFolderNode.SortNodes(node.Nodes);
			}

			/// <summary>
			/// Same shape as the extended handler's output, except that with no maximum the third
			/// slot carries a % suffix. With a maximum, current 3 of 8 gives 37 because the cast
			/// truncates 37.5.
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
						NTFSRootNode.strDeletedProcessingProc,
						string.Format("{0}", (int)(100D * current / maximum)),
						string.Format("{0} %", (int)(100D * current / maximum)),
					};
				}
			}

			/// <summary>
			/// The buffer holds an Int32 stage followed by an Int64 current and an Int64 maximum,
			/// read little-endian by BinaryReader; a shorter buffer makes the reads throw. Nothing
			/// is read or reported when CanProgress returns false.
			/// </summary>
			protected override void enumObserver_ProgressExtended(byte[] buffer, ref bool continue_)
			{
				if (CanProgress(ref continue_))
				{
					using (System.IO.MemoryStream ms = new System.IO.MemoryStream(buffer))
					{
						using (System.IO.BinaryReader br = new System.IO.BinaryReader(ms))
						{
							int stage = br.ReadInt32();
							long current = br.ReadInt64();
							long maximum = br.ReadInt64();
							
							string[] progress = null;
							if (maximum == 0)
							{
								progress = new string[] 
								{
									StorageNode.strProcessingItems,
									String.Format("{0}", current),
									String.Format("{0}", current)
								};
							}
							else
							{
								int value = (int)(100D * current / maximum);
								string valueString = string.Format("{0} %", value);

								// Stage 0 is labelled as deleted-file processing and any other
								// stage as folder-structure recovery; both use the same
								// percentage.
								if (stage == 0)
								{
									// The start line is traced only on the first stage-0 update
									// after the flag was cleared, and it names the parent of the
									// node being read.
									if (!fSearchDeletedFilesTaskStarted)
									{
										fSearchDeletedFilesTaskStarted = true;
										StringBuilder message = new StringBuilder();
										string category = Model.Model.MainModel.ResourceManager.GetHeader("Search");
										message.Append("Started searching deleted files for:\t");
										message.Append(node.Parent.Name);
										System.Diagnostics.Trace.WriteLine(message.Replace("\t", "    ").ToString(), category);
									}
									progress = new string[] 
									{ 
										NTFSRootNode.strDeletedProcessingProc, 
										value.ToString(), 
										valueString 
									};
								}
								else
								{
									progress = new string[] 
									{ 
										NTFSRootNode.strRecoveringFoldersStructProc, 
										value.ToString(), 
										valueString 
									};
								}
							}

							node.OnProgress(progress);
						}
					}
				}
			}

			protected override void enumObserver_Finished(NativeStatus status)
			{
				// Logs and clears the flag only when a start was traced, so a later search can
				// trace its own start.
				if (fSearchDeletedFilesTaskStarted)
				{
					StringBuilder message = new StringBuilder();
					string category = Model.Model.MainModel.ResourceManager.GetHeader("Search");
					message.Append("Finished searching deleted files");
					System.Diagnostics.Trace.WriteLine(message.ToString(), category);
					fSearchDeletedFilesTaskStarted = false;
				}
			}

			/// <summary>
			/// Same swap as the FAT root. A new Windows smart-analyzer node is merged, then
			/// replaces the first existing one under the Nodes lock; the break stops enumeration
			/// once the collection has changed.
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

		/// <summary>
		/// Lazily computed under its own lock. A node below a partition node gets false; any other
		/// node probes for the Windows system hive via IsSystemDisc.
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

		private ObjectRef<bool?> hasSmartAnalyzer = new ObjectRef<bool?>(null);
		private object syncCurrentNodeRead = new object();

		public NTFSRootNode(INode parent, StorageWrapper storage)
			: base(parent, storage)
		{ }

		protected override IReader CreateReader()
		{
			return new NTFSRootNodeReader(this);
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
				return "filesystem";
			}
		}

		private static Dictionary<string, string> categoriesMap;

		/// <summary>
		/// The first value given to propertyCategory is always overwritten, because TryGetValue sets
		/// it to null on a miss.
		/// </summary>
		protected override PropertySpec CreatePropertySpec(string propertyName, string category, Object val)
		{
			string propertyCategory = category;
			// Mapped names take their MFT category; for example, mft_zone_start goes under the MFT
			// zone header. Unmapped names fall back to the caller's category.
			if (!categoriesMap.TryGetValue(propertyName, out propertyCategory))
			{
				propertyCategory = category;
			}
			return base.CreatePropertySpec(propertyName, propertyCategory, val);
		}

		/// <summary>
		/// True when the Windows system registry hive path opens from this node.
		/// </summary>
		public bool IsSystemDisc()
		{
			if (SARootNode.OpenNodeByPath(this, @"windows\system32\config\system", this) != null)
			{
				return true;
			}
			return false;
		}

		#region IGridNode Members

		/// <summary>
		/// A grid sorter and columns are offered only when this root sits under another NTFS root
		/// node; otherwise both are null.
		/// </summary>
		public ISortingValueCreator SortingValueCreator
		{
			get 
			{
				if (Parent is NTFSRootNode)
				{
					return NTFSFolderNode.sortingValueCreator;
				}
				return null;
			}
		}

		public IEnumerable<string> PropertiesColumnsNames
		{
			get 
			{
				if (Parent is NTFSRootNode)
				{
					return NTFSFolderNode.propertiesColumnsNames;
				}
				return null;
			}
		}

		#endregion
	}
}
