using P2CModel.NativeWrappers;
using P2CModel.Nodes.Storage.Case;
using P2CModel.Nodes.Types;
using UtilsLib.PropertyUtils;

namespace P2CModel.NodesLogic
{
	/// <summary>
	/// The node of one storage of a mounted evidence. Its value streams are read when it is made:
	/// each goes through ProcessStream, and those that the node keeps no field for become
	/// properties through CreatePropertySpec.
	/// </summary>
	public class StorageNode : CheckableNode
	{
		internal static string strProcessingItems = resourceManager.GetHeader("Nodes.ProcessingItems");
		internal static string strProcessingProc = resourceManager.GetHeader("Nodes.ProcessingProc");

		private StorageWrapper storage;
		protected string storageType;
		private PropertyBag propertyBag = new PropertyBag();
		private IndexResult indexResult;
		private Connection injectedConnection;
		private string injectedURL;

		public StorageNode(INode parent, StorageWrapper storage)
			: base(parent)
		{
			this.storage = storage;
			this.storageType = storage.StorageType;
			foreach (IStreamValue stream in storage.GetStreamValues())
			{
				ProcessStream(stream);
			}
		}

		public StorageWrapper Storage
		{
			get { return storage; }
		}

		public string StorageType
		{
			get { return storageType; }
		}

		public override string Name
		{
			get { return storage.Name; }
		}

		public override PropertyBag PropertyBag
		{
			get { return propertyBag; }
		}

		/// <summary>
		/// The first mount point above this node, or null for a node outside the case.
		/// </summary>
		public MountPointNode MountPointNode
		{
			get
			{
				INode node = Parent;
				while (node != null && !(node is MountPointNode))
				{
					node = node.Parent;
				}
				return node as MountPointNode;
			}
		}

		/// <summary>
		/// Gives a node made outside the case tree the connection and URL it has in the tree.
		/// </summary>
		public void InjectionInit(Connection connection, string url)
		{
			injectedConnection = connection;
			injectedURL = url;
		}

		/// <summary>
		/// The path is that of the node's storage, which the storage itself gives.
		/// </summary>
		public void InjectionInit(Connection connection, string url, string path)
		{
			InjectionInit(connection, url);
		}

		public override string URL
		{
			get { return injectedURL != null ? injectedURL : base.URL; }
		}

		public virtual Connection Connection
		{
			get
			{
				if (injectedConnection != null)
				{
					return injectedConnection;
				}
				StorageNode parentStorage = Parent as StorageNode;
				if (parentStorage != null)
				{
					return parentStorage.Connection;
				}
				MountPointNode mountPoint = MountPointNode;
				return mountPoint == null ? null : mountPoint.Connection;
			}
		}

		public override string IconName
		{
			get { return IsContainer ? "folder" : "file"; }
		}

		/// <summary>
		/// What indexing found for this storage; null while it is not indexed.
		/// </summary>
		public IndexResult IndexResult
		{
			get { return indexResult; }
			set { indexResult = value; }
		}

		public virtual bool CanBeIndexed
		{
			get { return true; }
		}

		public virtual bool IsContainer
		{
			get { return storage.VariantType == StorageVariantType.Folder; }
		}

		protected virtual bool CanBeCleaned
		{
			get { return false; }
		}

		/// <summary>
		/// Drops the children read so far, once a walk over many nodes is done with this one.
		/// </summary>
		public void FreeForCleaning()
		{
			lock (synchNodesReaded)
			{
				DisposeChilds();
			}
		}

		internal virtual string PropertyResourcePrefics
		{
			get { return "Properties."; }
		}

		internal virtual string DefaultPropertyCategory
		{
			get { return resourceManager.GetHeader("Properties.Category.General"); }
		}

		protected virtual void ProcessStream(IStreamValue stream)
		{
			propertyBag.Properties.Add(CreatePropertySpec(stream.Name, DefaultPropertyCategory, stream.Value));
		}

		/// <summary>
		/// The property is headed by the resource PropertyResourcePrefics + its name and keeps
		/// the name as its stream's.
		/// </summary>
		protected virtual PropertySpec CreatePropertySpec(string propertyName, string category, object val)
		{
			PropertySpec propSpec = CreateReadOnlyProperty(PropertyResourcePrefics + propertyName, category, val);
			propSpec.StreamName = propertyName;
			return propSpec;
		}

		protected override IReader CreateReader()
		{
			return new StorageFolderNode.StorageFolderNodeReader(this);
		}

		public override void Dispose()
		{
			base.Dispose();
			storage.Dispose();
		}
	}
}
