/*
 * Root node over the case's hash lists. The constructor makes one child per stored list, and
 * CreateList adds both a new list to the case data and its node.
 */
using System;
using cmn.Interfaces.CaseDB;
using P2CModel.NodesLogic;

namespace P2CModel.Nodes.Hashes
{
	/// <summary>
	/// The case's hash lists, one DatabaseRootNode each.
	/// </summary>
	public class HashesRootNode : BaseContainerNode
	{
		private CaseDBProvider provider;

		public HashesRootNode(CaseDBProvider provider)
			: base(null)
		{
			this.provider = provider;
			foreach (HashListData list in provider.HashLists)
			{
				Nodes.Add(new DatabaseRootNode(this, list, provider));
			}
		}

		public override string Name
		{
			get { return resourceManager.GetHeader("Nodes.HashLists"); }
		}

		public override NodeCategory Category
		{
			get { return NodeCategory.Case; }
		}

		public DatabaseRootNode CreateList(string name)
		{
			HashListData list = new HashListData();
			list.Name = name;
			list.LastModified = DateTime.Now;
			// The case data is changed under the provider's lock and the child collection under
			// its own lock. OnInsert then announces the new node after both locks are released.
			lock (provider.SyncTaskData)
			{
				provider.HashLists.Add(list);
			}
			DatabaseRootNode node = new DatabaseRootNode(this, list, provider);
			lock (Nodes)
			{
				Nodes.Add(node);
			}
			OnInsert(node);
			return node;
		}

		protected override IReader CreateReader()
		{
			return new LeafNodeReader(this);
		}
	}
}
