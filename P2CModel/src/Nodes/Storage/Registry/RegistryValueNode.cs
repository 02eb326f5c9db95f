/*
 * A registry value record, made by its nested generator. It has its own icon and leaves all its
 * streams to RecordNode.
 */
using P2CModel.NativeWrappers;
using P2CModel.NodesLogic;

namespace P2CModel.Nodes.Storage.Registry
{
	[NodeType("Registry")]
	public class RegistryValueNode : RecordNode
	{
		public class RegistryValueNodeGenerator : IStorageNodeGenerator
		{
			public StorageNode CreateNode(INode parent, StorageWrapper storage)
			{
				return new RegistryValueNode(parent, storage);
			}
		}

		public RegistryValueNode(INode parent, StorageWrapper storage)
			: base(parent, storage)
		{
		}

		public override string IconName
		{
			get { return "registry_value"; }
		}

		internal override string PropertyResourcePrefics
		{
			// Property headers of its streams are looked up under this prefix.
			get { return "Properties.Registry."; }
		}
	}
}
