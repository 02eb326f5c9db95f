using System.Collections.Generic;
using P2CModel.NativeWrappers;
using P2CModel.NodesLogic;

namespace P2CModel.Nodes.Smart_Analyser
{
	public enum AdvancedSaType
	{
		Windows
	}

	/// <summary>
	/// The smart analyser of a file system that holds a system; its child is the registry
	/// category over the system roots.
	/// </summary>
	[NodeType("AdvancedSA")]
	public class AdvancedSaRootNode : CheckableNode
	{
		private StorageNode storageNode;
		private AdvancedSaType type;

		public AdvancedSaRootNode(INode parent, StorageNode storageNode, AdvancedSaType type)
			: base(parent)
		{
			this.storageNode = storageNode;
			this.type = type;
		}

		public override string Name
		{
			get { return resourceManager.GetHeader("Nodes.AdvancedSa." + type); }
		}

		public override string IconName
		{
			get { return "smart_analyser"; }
		}

		protected override IReader CreateReader()
		{
			return new AdvancedSaRootNodeReader(this);
		}

		/// <summary>
		/// The analysed file system is the one system root; the category owns a handle of its own
		/// on its storage.
		/// </summary>
		private class AdvancedSaRootNodeReader : BaseContainerNodeReader
		{
			public AdvancedSaRootNodeReader(AdvancedSaRootNode node)
				: base(node)
			{
			}

			protected override void ReadNodes()
			{
				List<StorageWrapper> rootStorages = new List<StorageWrapper>();
				rootStorages.Add(((AdvancedSaRootNode)node).storageNode.Storage.Clone());
				INodeCollection childs = new INodeCollection();
				childs.Add(new AdvancedSaRegCategoryNode(node, rootStorages));
				lock (node.Nodes)
				{
					node.Nodes.AddRange(childs);
				}
				node.OnAddedChilds(childs);
			}
		}
	}
}
