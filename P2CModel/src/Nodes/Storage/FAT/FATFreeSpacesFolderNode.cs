/*
 * Represents a FAT free-space folder node whose mode is fixed at construction. When storageType
 * ends with "Detected", it shows a types icon and size, cluster and sector columns. Otherwise it
 * shows a free-space icon and no column list. Its reader turns native progress buffers into
 * three-string progress messages for node.OnProgress, showing either a processed amount or a
 * percentage.
 */
using System;
using System.Collections.Generic;
using P2CModel.NodesLogic;
using P2CModel.NativeWrappers;
using System.IO;

namespace P2CModel.Nodes.Storage.FAT
{
    [NodeType("FAT")]
    [NodeType("FS")]
    [NodeType("FreeSpace")]
    public class FATFreeSpacesFolderNode : StorageFolderNode, IGridNode
    {
        /// <summary>
        /// Property names whose FAT headers become the grid columns; the static constructor builds
        /// the headers once, in this order.
        /// </summary>
        static string[] propertiesNames = new string[] { "size", "cluster", "sector" };
        internal static List<string> propertiesColumnsNames = new List<string>();

        bool detectedItems;

        protected static string strFreeSpacesSearch = resourceManager.GetHeader("Nodes.FreeSpacesSearch");

        static FATFreeSpacesFolderNode()
        {
            foreach (string n in propertiesNames)
            {
                propertiesColumnsNames.Add(resourceManager.GetHeader("Properties.FAT." + n));
            }
        }
        public FATFreeSpacesFolderNode(INode parent, StorageWrapper storage)
            : base(parent, storage)
        {
            // Fixed for the node's lifetime; IconName and PropertiesColumnsNames both branch on
            // it.
            detectedItems = storageType.EndsWith("Detected");
        }

        protected override IReader CreateReader()
        {
            return new FATFreeSpacesFolderNodeReader(this);
        }

        /// <summary>
        /// Returns false for every free-space folder, in either mode.
        /// </summary>
        public override bool AllowVFM
        {
            get
            {
                return false;
            }
        }

        internal override string PropertyResourcePrefics
        {
            get { return "Properties.FAT."; }
        }

        internal override string DefaultPropertyCategory
        {
            get
            {
                // The header is looked up again on every read rather than cached.
                return resourceManager.GetHeader("Properties.Category.FAT");
            }
        }

        #region IStorageNode Members

        public override string IconName
        {
            get
            {

                if (detectedItems)
                {
                    return "types";
                }
                else
                {
                    return "filesystem_free";
                }
            }
        }
        #endregion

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
                // In free-space mode the grid gets null instead of the column list.
                if (!detectedItems)
                {
                    return null;
                }
                return propertiesColumnsNames;
            }
        }

        #endregion

        #region StorageNodeGenerator class
        public class FATFreeSpacesFolderNodeGenerator : IStorageNodeGenerator
        {
            #region IStorageNodeGenerator Members
            public StorageNode CreateNode(INode parent, StorageWrapper storage)
            {
                return new FATFreeSpacesFolderNode(parent, storage);
            }
            #endregion
        }
        #endregion
        internal class FATFreeSpacesFolderNodeReader : StorageFolderNodeReader
        {
            public FATFreeSpacesFolderNodeReader(StorageNode storageNode)
                : base(storageNode)
            {
            }

            /// <summary>
            /// Nothing is reported unless CanProgress allows it. The buffer holds an int32 object
            /// type, an int64 processed amount and an int64 total, read in that order. The object
            /// type is read first to advance to the later fields.
            /// </summary>
            protected override void enumObserver_ProgressExtended(byte[] buffer, ref bool continue_)
            {
                if (CanProgress(ref continue_))
                {
                    using (MemoryStream ms = new MemoryStream(buffer))
                    using (BinaryReader br = new BinaryReader(ms))
                    {
                        int objectType = br.ReadInt32();
                        Int64 length = br.ReadInt64();
                        Int64 total = br.ReadInt64();

                        string[] progressData = null;
                        // A zero total allows no percentage, so the raw processed amount is shown
                        // instead.
                        if (total == 0)
                        {
                            progressData = new string[] { StorageNode.strProcessingItems, "", length.ToString() };
                        }
                        else
                        {
                            // The percentage is computed in double and truncated. For example, a
                            // length of 333 and a total of 1000 give 33.3, shown as "33 %".
                            int progress = (int)((100.0 * length) / total);
                            string strProgress = string.Format("{0} %", progress);
                            progressData = new string[] { StorageNode.strProcessingProc, "", strProgress };
                        }
                        node.OnProgress(progressData);

                    }
                }
            }
        }
    }
}
