/*
 * Represents a Chrome history storage as a grid node whose column headers are resolved once from
 * resources, with a nested generator through which a storage-node factory creates it.
 */
using System.Collections.Generic;
using P2CModel.NodesLogic;
using cmn.Interfaces;

namespace P2CModel.Nodes.Storage.Chrome
{
	[NodeType("Chrome")]
	public class ChromeHistoryRootNode : StorageNode, IGridNode
	{
		public class ChromeHistoryRootNodeGenerator : IStorageNodeGenerator
		{
			#region IStorageNodeGenerator Members

			public StorageNode CreateNode(INode parent, NativeWrappers.StorageWrapper storage)
			{
				return new ChromeHistoryRootNode(parent, storage);
			}

			#endregion
		}

		static string[] propertiesNames = { "URL", "called_from", "Title", "visit_date" };
		
		internal static List<string> propertiesColumnsNames;

		/// <summary>
		/// Headers are looked up in propertiesNames order under the 'Properties.Chrome.' prefix, so
		/// 'URL' reads key Properties.Chrome.URL.
		/// </summary>
		static ChromeHistoryRootNode()
		{
			propertiesColumnsNames = new List<string>();
			foreach (string propName in propertiesNames)
				propertiesColumnsNames.Add(BaseContainerNode.resourceManager.GetHeader("Properties.Chrome." + propName));

		}

		public ChromeHistoryRootNode(INode parent, NativeWrappers.StorageWrapper storage) : base(parent, storage)
		{ 
		}

		public override string IconName
		{
			get { return "chrome"; }
		}

		/// <summary>
		/// This node is not indexable, and SortingValueCreator below supplies no sorting value
		/// creator.
		/// </summary>
		public override bool CanBeIndexed
		{
			get { return false; }
		}

		public ISortingValueCreator SortingValueCreator
		{
			get { return null; }
		}

		public IEnumerable<string> PropertiesColumnsNames
		{
			get { return propertiesColumnsNames; }
		}
	}
}
