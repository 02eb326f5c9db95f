using System;

namespace P2CModel.NodesLogic
{
	/// <summary>
	/// Rewrites the URL and node that a navigation opens, for the node types it names.
	/// </summary>
	public interface IURLConvertor
	{
		Type[] NodeTypes { get; }
		void Convert(ref string URL, ref INode node, IURLConvertorParameter param);
	}

	/// <summary>
	/// Tells a convertor who navigates.
	/// </summary>
	public interface IURLConvertorParameter
	{
	}

	/// <summary>
	/// The navigation of a search result, which opens the record itself.
	/// </summary>
	public class Search_URLParameter : IURLConvertorParameter
	{
		private static Search_URLParameter self = new Search_URLParameter();

		public static Search_URLParameter Self
		{
			get { return self; }
		}
	}
}
