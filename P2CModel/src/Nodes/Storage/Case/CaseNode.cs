using P2CModel.NativeWrappers;
using P2CModel.NodesLogic;
using P2CModel.PluginContexts;
using UtilsLib.Generic;

namespace P2CModel.Nodes.Storage.Case
{
	/// <summary>
	/// The root of a case; its children are the mount points of its evidence.
	/// </summary>
	public class CaseNode : BaseContainerNode
	{
		private string name;

		public CaseNode(string name)
			: base(null)
		{
			this.name = name;
		}

		public override string Name
		{
			get { return name; }
		}

		public override string URLName
		{
			get { return "case:"; }
		}

		public override string IconName
		{
			get { return "case"; }
		}

		public override NodeCategory Category
		{
			get { return NodeCategory.Case; }
		}

		/// <summary>
		/// Mounts a source through the storage processor of the connection at ipAddress and port,
		/// adds its mount point to the case and hands it out through refMountPoint.
		/// </summary>
		public void CreateMountPoint(string source, StorageContainer options, MountSourceType mountSourceType,
			string ipAddress, int port, string pluginId, ObjectRef<MountPointNode> refMountPoint)
		{
			Connection connection = Connection.Local;
			if (connection.IpAddress != ipAddress || connection.Port != port)
			{
				connection = new Connection(ipAddress, port);
			}
			StorageWrapper root;
			using (UserContext context = new UserContext(connection))
			{
				root = connection.StorageProcessor.MountSource(context, source, (int)mountSourceType, pluginId);
			}
			using (DisposeGuard<StorageWrapper> guard = new DisposeGuard<StorageWrapper>(root))
			{
				MountPointNode mountPoint = new MountPointNode(this, root, source, mountSourceType, pluginId, connection);
				guard.Release();
				mountPoint.Read();
				lock (Nodes)
				{
					Nodes.Add(mountPoint);
				}
				OnInsert(mountPoint);
				refMountPoint.Value = mountPoint;
			}
		}

		protected override IReader CreateReader()
		{
			return new LeafNodeReader(this);
		}
	}
}
