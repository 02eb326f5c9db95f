/*
 * Defines the root node shown for an archive storage. It is built through ArchiveRootNodeGenerator
 * and reads its children with a reader whose SortNodes calls ArchiveFolderNode.SortNodes. For its
 * grid it reuses ArchiveFolderNode's sorting value creator and column names. Property specs go
 * through a static name-to-category map, so every archive attribute flag is grouped under one
 * attributes category, while any other property keeps the category supplied by the base class.
 */
using System.Collections.Generic;
using P2CModel.NodesLogic;
using P2CModel.NativeWrappers;
using P2CModel.Properties;

namespace P2CModel.Nodes.Storage.Archive
{
    [NodeType("Archive")]
    public class ArchiveRootNode : StorageFolderNode, IGridNode
    {
        /// <summary>
        /// Maps property names to display categories; it is filled once by the static constructor
        /// and only read afterward.
        /// </summary>
        private static Dictionary<string, string> categoriesMap = new Dictionary<string, string>();

        /// <summary>
        /// Static field initializers run before the static constructor body, so this header is
        /// already loaded when categoriesMap is filled.
        /// </summary>
        static internal string AttributesCategory = resourceManager.GetHeader("Properties.Archive.archive_attributes");

        #region ----------------------- Node has been created in native code --------------------
        public ArchiveRootNode(INode parent, StorageWrapper storage)
            : base(parent, storage)
        {
        }
        #endregion

        protected override IReader CreateReader()
        {
            return new ArchiveRootNodeReader(this);
        }

        #region IGridNode Members

        /// <summary>
        /// Returns the same sorting creator as ArchiveFolderNode, so the root sorts its grid the
        /// same way as nested archive folders.
        /// </summary>
        public ISortingValueCreator SortingValueCreator
        {
            get
            {
                return ArchiveFolderNode.sortingValueCreator;
            }
        }

        public IEnumerable<string> PropertiesColumnsNames
        {
            get
            {
                return ArchiveFolderNode.propertiesColumnsNames;
            }
        }

        #endregion
        #region ArchiveRootNodeGenerator class
        public class ArchiveRootNodeGenerator : IStorageNodeGenerator
        {
            #region IStorageNodeGenerator Members
            public StorageNode CreateNode(INode parent, StorageWrapper storage)
            {
                return new ArchiveRootNode(parent, storage);
            }

            #endregion
        }
        #endregion

        #region ArchiveRootNodeReader class
        internal class ArchiveRootNodeReader : StorageFolderNodeReader
        {
            public ArchiveRootNodeReader(StorageNode storageNode)
                : base(storageNode)
            {
            }

            /// <summary>
            /// Sorts the child nodes with ArchiveFolderNode's rules, keeping the root's order
            /// consistent with nested folders.
            /// </summary>
            protected override void SortNodes()
            {
                ArchiveFolderNode.SortNodes(node.Nodes);
            }
        }
        #endregion
        /// <summary>
        /// All eleven attribute flags go to the same attributes category. Add throws on a duplicate
        /// key, so each name can appear here only once.
        /// </summary>
        static ArchiveRootNode()
        {
            categoriesMap.Add("archive_atr_archive", AttributesCategory);
            categoriesMap.Add("archive_atr_compressed", AttributesCategory);
            categoriesMap.Add("archive_atr_encrypted", AttributesCategory);
            categoriesMap.Add("archive_atr_hidden", AttributesCategory);
            categoriesMap.Add("archive_atr_readonly", AttributesCategory);
            categoriesMap.Add("archive_atr_system", AttributesCategory);
            categoriesMap.Add("archive_atr_offline", AttributesCategory);
            categoriesMap.Add("archive_atr_sparse", AttributesCategory);
            categoriesMap.Add("archive_atr_indexed", AttributesCategory);
            categoriesMap.Add("archive_atr_temporary", AttributesCategory);
            categoriesMap.Add("archive_atr_reparse", AttributesCategory);
        }

        public override string IconName
        {
            get { return "archive"; }
        }


        internal override string PropertyResourcePrefics
        {
            get
            {
                return "Properties.Archive.";
            }
        }

        /// <summary>
        /// Replaces the incoming category only for names in categoriesMap. For example,
        /// archive_atr_hidden is shown under AttributesCategory.
        /// </summary>
        protected override UtilsLib.PropertyUtils.PropertySpec CreatePropertySpec(string propertyName, string category, object val)
        {
            string propertyCategory = category;
            // A property not in the map keeps the category passed in.
            if (!categoriesMap.TryGetValue(propertyName, out propertyCategory))
            {
                // TryGetValue writes null into the out variable on a miss, so the incoming
                // category has to be restored here.
                propertyCategory = category;
            }

            return base.CreatePropertySpec(propertyName, propertyCategory, val);
        }
    }
}
