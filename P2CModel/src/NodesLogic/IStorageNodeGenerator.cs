using P2CModel.NativeWrappers;

namespace P2CModel.NodesLogic
{
	/// <summary>
	/// Makes the node of one storage type; registered in the StorageNodeFactory.
	/// </summary>
	public interface IStorageNodeGenerator
	{
		StorageNode CreateNode(INode parent, StorageWrapper storage);
	}

	/// <summary>
	/// A generator whose node is made as a link of a chain and read by the chain's owner.
	/// </summary>
	public interface IStorageNodeGeneratorForChain
	{
		StorageNode CreateNodeForChain(INode parent, StorageWrapper storage);
	}
}
