using System.Collections.Generic;

namespace P2CModel.NodesLogic
{
	/// <summary>
	/// A node shown in a grid: the property columns of its row and how their values sort.
	/// </summary>
	public interface IGridNode
	{
		ISortingValueCreator SortingValueCreator { get; }
		IEnumerable<string> PropertiesColumnsNames { get; }
	}
}
