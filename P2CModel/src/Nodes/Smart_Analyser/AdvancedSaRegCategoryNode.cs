/*
 * Builds a case-category node that owns one storage node per root storage and exposes them as
 * SARootNode children. The constructor turns each StorageWrapper into a StorageNode through the
 * model's factory. The nested reader later wraps those nodes in SARootNode objects numbered by
 * position. DeterminatedRead first makes sure the reader has run, then hands each child to a
 * callback that can stop the walk.
 */
using System.Collections.Generic;
using UtilsLib.Generic;
using P2CModel.NativeWrappers;
using P2CModel.Nodes.Storage.Case.Detected;
using P2CModel.Nodes.Storage.Case;
using P2CModel.Model;
using UtilsLib;
using P2CModel.NodesLogic;
using UtilsLib.Threading;
using P2CModel.Jobs;
using cmn;
using UtilsLib.Interfaces;
using UtilsLib.Enumerators.Storage;
using UtilsLib.PropertyUtils;

namespace P2CModel.Nodes.Smart_Analyser
{
	[NodeType("AdvancedSA")]
	public class AdvancedSaRegCategoryNode : CheckableNode, IDeterminatedNode
	{
		INodeCollection rootStorageNodes = new INodeCollection();

		public AdvancedSaRegCategoryNode(INode parent, List<StorageWrapper> rootStorages) 
			: base(parent)
		{
			foreach(StorageWrapper rootStorage in rootStorages)
			{
				// If CreateNode throws, the guard disposes the storage; after success, Release
				// leaves it with the new node.
				using (DisposeGuard<StorageWrapper> guard = new DisposeGuard<StorageWrapper>(rootStorage))
				{
                    StorageNode node = Model.Model.MainModel.StorageNodeFactory.CreateNode(
                                                        rootStorage.StorageType, this, rootStorage);
					guard.Release();

					rootStorageNodes.Add(node);
				}
			}
		}

		public INodeCollection SystemRootNodes
		{
			get { return rootStorageNodes; }
		}

		#region ICategoryNode Members

		public override NodeCategory Category
		{
			get { return NodeCategory.Case; }
		}

		#endregion

		#region INode Members

		public override string Name
		{
			get { return BaseContainerNode.resourceManager.GetHeader("Nodes.AdvancedSaRegistry"); }
		}

		public override string IconName
		{
			get { return "registry"; }
		}

		protected override IReader CreateReader()
		{
			return new AdvancedSaRegCategoryNodeReader(this);
		}

		#endregion

		#region IPropertyBagProvider Members

		/// <summary>
		/// Each access returns a new, empty bag.
		/// </summary>
		public override PropertyBag PropertyBag
		{
			get { return new PropertyBag(); }
		}
		#endregion

		/// <summary>
		/// Storage nodes are disposed before base cleanup because this node created them in its
		/// constructor.
		/// </summary>
		public override void Dispose()
		{
			foreach (INode node in rootStorageNodes)
				node.Dispose();

			base.Dispose();
		}

		internal class AdvancedSaRegCategoryNodeReader : BaseContainerNodeReader
		{
			public AdvancedSaRegCategoryNodeReader(BaseContainerNode node) : base(node)
			{}

			#region BaseContainerNodeReader Members

			protected override void ReadNodes()
			{
				lock (node.Nodes)
				{
					AdvancedSaRegCategoryNode regCategoryNode = node as AdvancedSaRegCategoryNode;
					INodeCollection rootNodes = new INodeCollection();
					int index = 0;
					// Index follows SystemRootNodes order, so the first root storage gets 0 and
					// the second gets 1.
					foreach (INode storageNode in regCategoryNode.SystemRootNodes)
						rootNodes.Add(new SARootNode(node, storageNode, index++));

					node.Nodes.AddRange(rootNodes);
					// The children are added and announced while the lock on node.Nodes is held.
					node.OnAddedChilds(rootNodes);
				}
			}

			#endregion

			#region IDeterminatedNode Members

			public void DeterminatedRead(DeterminatedReadDelegate childsSender)
			{
				// One shared flag goes to every callback; a callback that sets it to false stops
				// the walk after its own child.
				ObjectRef<bool> continue_ = new ObjectRef<bool>(true);
				foreach(INode childNode in node.Nodes)
				{
					// A child that does not implement IDeterminatedNode is passed as null.
					childsSender(childNode as IDeterminatedNode, continue_);
					if(!(bool)continue_)
						break;
				}
			}

			#endregion
		}

		#region IDeterminatedNode Members

		public void DeterminatedRead(DeterminatedReadDelegate childsSender)
		{
			// The lock covers only the check and the first read, so concurrent callers create and
			// read the reader once.
			lock (synchNodesReaded)
			if (reader == null)
			{
				reader = this.CreateReader();
				reader.Read();
			}

			// CreateReader in this class returns an AdvancedSaRegCategoryNodeReader, which is the
			// type this cast expects.
			AdvancedSaRegCategoryNodeReader regCategoryNodeReader = reader as AdvancedSaRegCategoryNodeReader;
			regCategoryNodeReader.DeterminatedRead(childsSender);
		}

		#endregion
	}
}
