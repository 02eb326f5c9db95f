/*
 * Free-space node for HFS volumes, created by its nested generator. It takes its behaviour from
 * DetectingFileNode and only supplies the HFS property resource prefix and category and turns off
 * the extension check.
 */
using P2CModel.NativeWrappers;

using UtilsLib.PropertyUtils;
using P2CModel.NodesLogic;

using P2CTypes;

namespace P2CModel.Nodes.Storage.HFS
{
    [NodeType("HFS")]
    [P2CModel.NodesLogic.NodeType("FS")]
    [P2CModel.NodesLogic.NodeType("FreeSpace")]
	public class HFSFreeSpaceNode : DetectingFileNode
	{
		public class HFSFreeSpaceNodeGenerator : IStorageNodeGenerator
		{
			#region IStorageNodeGenerator Members

			public StorageNode CreateNode( INode parent, StorageWrapper storage )
			{
				return new HFSFreeSpaceNode( parent, storage );
			}

			#endregion
		}

		public HFSFreeSpaceNode( INode parent, StorageWrapper storage )
			: base( parent, storage )
		{
		}

		internal override string PropertyResourcePrefics
		{
			get
			{
				return "Properties.HFS.";
			}
		}

		internal override string DefaultPropertyCategory
		{
			get
			{
				return resourceManager.GetHeader( "Properties.Category.HFS" );
			}
		}
        /// <summary>
        /// Returns false for every instance, so no HFS free-space node asks for an extension check.
        /// </summary>
        public override bool NeedExtensionCheck()
        {
            return false;
        }

    }
}
