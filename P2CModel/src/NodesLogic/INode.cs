using System;
using UtilsLib.PropertyUtils;

namespace P2CModel.NodesLogic
{
	/// <summary>
	/// A node of the case tree: a case, a mount point, a storage or an analyser node.
	/// </summary>
	public interface INode : IDisposable
	{
		string Name { get; }
		/// <summary>
		/// The node's own part of its URL.
		/// </summary>
		string URLName { get; }
		/// <summary>
		/// The parent's URL, a slash and the URLName.
		/// </summary>
		string URL { get; }
		string IconName { get; }
		INode Parent { get; }
		INodeCollection Nodes { get; }
		NodeCategory Category { get; }
		PropertyBag PropertyBag { get; }
		/// <summary>
		/// Whether the node is taken into a report.
		/// </summary>
		bool IsChecked { get; set; }
		void Read();
	}
}
