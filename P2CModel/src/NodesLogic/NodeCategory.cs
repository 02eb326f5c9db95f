/*
 * The two categories a node reports through INode.Category: case or storage.
 */
namespace P2CModel.NodesLogic
{
	public enum NodeCategory
	{
		Case,
		Storage
	}
}
