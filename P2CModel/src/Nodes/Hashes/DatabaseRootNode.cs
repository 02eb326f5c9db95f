using System;
using System.Collections.Generic;
using cmn.Interfaces.CaseDB;
using P2CModel.NodesLogic;
using UtilsLib.PropertyUtils;

namespace P2CModel.Nodes.Hashes
{
	/// <summary>
	/// One hash list of the case: MD5s by group, each with its description. Its properties show
	/// its name, how many hashes it holds and when it was last modified.
	/// </summary>
	public class DatabaseRootNode : BaseContainerNode
	{
		private HashListData list;
		private CaseDBProvider provider;

		public DatabaseRootNode(INode parent, HashListData list, CaseDBProvider provider)
			: base(parent)
		{
			this.list = list;
			this.provider = provider;
		}

		public override string Name
		{
			get { return list.Name; }
		}

		public override string IconName
		{
			get { return "md5"; }
		}

		public override NodeCategory Category
		{
			get { return NodeCategory.Case; }
		}

		public List<HashData> Hashes
		{
			get { return list.Hashes; }
		}

		public override PropertyBag PropertyBag
		{
			get
			{
				PropertyBag bag = new PropertyBag();
				string category = resourceManager.GetHeader("Properties.Category.General");
				lock (provider.SyncTaskData)
				{
					bag.Properties.Add(CreateReadOnlyProperty("Properties.HashList.Name", category, list.Name));
					bag.Properties.Add(CreateReadOnlyProperty("Properties.HashList.Count", category, list.Hashes.Count));
					bag.Properties.Add(CreateReadOnlyProperty("Properties.HashList.LastModified", category, list.LastModified));
				}
				return bag;
			}
		}

		/// <summary>
		/// An MD5 that the group holds already takes the new description.
		/// </summary>
		public void AddGroupMD5(string group, string md5, string description)
		{
			lock (provider.SyncTaskData)
			{
				foreach (HashData hash in list.Hashes)
				{
					if (hash.Group == group && hash.MD5 == md5)
					{
						hash.Description = description;
						return;
					}
				}
				HashData added = new HashData();
				added.Group = group;
				added.MD5 = md5;
				added.Description = description;
				list.Hashes.Add(added);
			}
		}

		/// <summary>
		/// Adds each MD5 of the dictionary with its description to the group.
		/// </summary>
		public void AddGroupMD5(string group, Dictionary<string, string> md5Descriptions)
		{
			foreach (KeyValuePair<string, string> pair in md5Descriptions)
			{
				AddGroupMD5(group, pair.Key, pair.Value);
			}
		}

		public void UpdateLastModifiedProperty()
		{
			lock (provider.SyncTaskData)
			{
				list.LastModified = DateTime.Now;
			}
		}

		protected override IReader CreateReader()
		{
			return new LeafNodeReader(this);
		}
	}
}
