/*
 * Turns an object into the IComparable value that grid sorting compares.
 */
using System;

namespace P2CModel.NodesLogic
{
	public interface ISortingValueCreator
	{
		IComparable CreateSortingValue(object data);
	}
}
