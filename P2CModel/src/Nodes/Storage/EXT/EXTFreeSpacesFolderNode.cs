/*
 * Folder node for EXT free-space listings. CreateReader hands out a reader whose progress callback
 * decodes a binary buffer into a three-part status line and passes it to OnProgress. A static
 * constructor resolves the localised column headers once for the type. Each instance records
 * whether its storage type ends in "Detected". That flag chooses the icon and decides whether
 * PropertiesColumnsNames returns the headers or null.
 */
using System;
using System.Collections.Generic;
using cmn.Interfaces;
using P2CModel.NodesLogic;
using P2CModel.NativeWrappers;

namespace P2CModel.Nodes.Storage.EXT
{
    [NodeType("FreeSpace")]
    [P2CModel.NodesLogic.NodeType("FS")]
    [P2CModel.NodesLogic.NodeType("EXT")]
    public class EXTFreeSpacesFolderNode : StorageFolderNode, IGridNode
    {
        public class EXTFreeSpacesFolderNodeGenerator : IStorageNodeGenerator
        {
            #region IStorageNodeGenerator Members

            public StorageNode CreateNode(INode parent, StorageWrapper storage)
            {
                return new EXTFreeSpacesFolderNode(parent, storage);
            }

            #endregion
        }

        new internal class EXTFreeSpacesFolderNodeReader : StorageFolderNode.StorageFolderNodeReader
        {
            public EXTFreeSpacesFolderNodeReader(StorageNode storageNode) : base( storageNode )
            {
            }

            protected override void enumObserver_ProgressExtended(byte[] buffer, ref bool continue_)
            {
                // CanProgress also receives the continue flag by reference, and nothing is decoded
                // unless it returns true.
                if (CanProgress(ref continue_))
                {
                    using (System.IO.MemoryStream ms = new System.IO.MemoryStream(buffer))
                    using (System.IO.BinaryReader sr = new System.IO.BinaryReader(ms))
                    {
                        // Buffer layout as read here: a 32-bit value that is skipped, then two
                        // 64-bit counts, the items iterated so far and the total.
                        sr.ReadInt32();// some data

                        long iterated = sr.ReadInt64();
                        long total = sr.ReadInt64();
                        string[] info = null;
                        // With a total of zero no percentage can be formed, so the raw iterated
                        // count is shown with the items caption instead.
                        if (total == 0)
                        {
                            info = new string[] { strProcessingItems, "", iterated.ToString() };
                        }
                        else
                        {
                            // The cast truncates. For example, iterated 1 and total 3 gives 33.33,
                            // which becomes 33 and the text "33 %"; iterated 40 of 160 gives "25
                            // %".
                            int percent = (int)(100d * iterated / total);
                            string percentString = string.Format("{0} %", percent);
                            info = new string[] { strProcessingProc, "", percentString };
                        }

                        node.OnProgress(info);
                    }
                }
            }
        }

        #region Properties

        /// <summary>
        /// These keys are resolved under the Properties.EXT. prefix in the static constructor, and
        /// their order sets the order of the column headers.
        /// </summary>
        private static string[] propertiesNames = { "file_size", "block", "sector" };
        internal static List<string> propertiesColumnsNames = new List<string> ();

		protected static string strFreeSpacesSearch;

        // General
        bool detectedItems;

        #endregion

        static EXTFreeSpacesFolderNode ()
        {
            foreach ( string item in propertiesNames )
            {
                // The list is static and filled only here, so every instance shares the same
                // headers.
                propertiesColumnsNames.Add (resourceManager.GetHeader ("Properties.EXT." + item)); 
            }

			strFreeSpacesSearch = resourceManager.GetHeader( "Nodes.FreeSpacesSearch" );
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EXTFreeSpacesFolderNode"/> class.
        /// </summary>
        public EXTFreeSpacesFolderNode(INode parent, StorageWrapper storage) : base( parent, storage )
        {
            // Only folders whose storage type ends in "Detected" get the "types" icon and the
            // column headers.
            detectedItems = storageType.EndsWith ("Detected");
        }

        protected override IReader CreateReader()
        {
            return new EXTFreeSpacesFolderNodeReader(this);
        }

        public override bool AllowVFM
        {
            get { return false;  }
        }

		internal override string PropertyResourcePrefics
		{
			get
			{
				return "Properties.EXT.";
			}
		}

		internal override string DefaultPropertyCategory
		{
			get
			{
				return resourceManager.GetHeader( "Properties.Category.EXT" );
			}
		}

        public override string IconName
        {
            get { return detectedItems ? "types" : "filesystem_free"; }
        }
        public ISortingValueCreator SortingValueCreator
        {
            get { return null; }
        }

        public IEnumerable<string> PropertiesColumnsNames
        {
            get { return detectedItems ? propertiesColumnsNames : null; }
        }
    }
}
