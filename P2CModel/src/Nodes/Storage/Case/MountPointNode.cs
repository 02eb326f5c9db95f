/*
 * Holds one mounted evidence source: the storage the mount returned, the source string, the mount
 * type, the plugin id and the connection it was mounted through. Read runs the reader once, and
 * the reader asks the main model's StorageNodeFactory to make a node for the root storage, chosen
 * by its storage type, with this mount point as the parent. That node becomes the mount point's
 * only child, and listeners then hear of it through OnAddedChilds.
 */
using System.Collections.Generic;
using System.IO;
using P2CModel.NativeWrappers;
using P2CModel.NodesLogic;

namespace P2CModel.Nodes.Storage.Case
{
	/// <summary>
	/// One mounted evidence source; its child is the node of the storage that the mount gave.
	/// </summary>
	public class MountPointNode : BaseContainerNode
	{
		/// <summary>
		/// The mounted storage; the reader passes this same wrapper to the child node rather than a
		/// clone.
		/// </summary>
		private StorageWrapper root;
		private string source;
		private MountSourceType mountSourceType;
		private string pluginId;
		private Connection connection;

		public MountPointNode(INode parent, StorageWrapper root, string source, MountSourceType mountSourceType,
			string pluginId, Connection connection)
			: base(parent)
		{
			this.root = root;
			this.source = source;
			this.mountSourceType = mountSourceType;
			this.pluginId = pluginId;
			this.connection = connection;
		}

		public override string Name
		{
			// Trailing separators are trimmed first, so a folder source such as "C:\evidence\"
			// gives "evidence" rather than an empty name.
			get { return Path.GetFileName(source.TrimEnd('/', '\\')); }
		}

		public override string IconName
		{
			get { return "evidence"; }
		}

		public override NodeCategory Category
		{
			get { return NodeCategory.Case; }
		}

		public string Source
		{
			get { return source; }
		}

		public MountSourceType MountSourceType
		{
			get { return mountSourceType; }
		}

		public string PluginId
		{
			get { return pluginId; }
		}

		public Connection Connection
		{
			get { return connection; }
		}

		/// <summary>
		/// What the mount log lists beside the source and plugin.
		/// </summary>
		public List<object> GetLogableParams()
		{
			List<object> logableParams = new List<object>();
			logableParams.Add("Source type: " + mountSourceType);
			logableParams.Add(string.Format("Agent: {0}:{1}", connection.IpAddress, connection.Port));
			return logableParams;
		}

		protected override IReader CreateReader()
		{
			return new MountPointNodeReader(this);
		}

		/// <summary>
		/// Makes the node of the mounted storage, which then owns the storage.
		/// </summary>
		private class MountPointNodeReader : BaseContainerNodeReader
		{
			public MountPointNodeReader(MountPointNode node)
				: base(node)
			{
			}

			protected override void ReadNodes()
			{
				MountPointNode mountPoint = (MountPointNode)node;
				StorageNode rootNode = Model.Model.MainModel.StorageNodeFactory.CreateNode(mountPoint.root.StorageType, mountPoint, mountPoint.root);
				INodeCollection childs = new INodeCollection();
				childs.Add(rootNode);
				// Nodes is locked while the child is added, as the other readers do.
				lock (node.Nodes)
				{
					node.Nodes.AddRange(childs);
				}
				node.OnAddedChilds(childs);
			}
		}
	}
}
