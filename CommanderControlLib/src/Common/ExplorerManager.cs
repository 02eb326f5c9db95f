using System;
using System.Collections.Generic;
using System.Diagnostics;
using P2CModel.Model;
using P2CModel.Nodes.Storage.NEMX;
using P2CModel.Nodes.Types;
using P2CModel.NodesLogic;
using P2CModel.Tasks;
using UtilsLib.Generic;

namespace Common
{
	#region Delegates

	public delegate void CanOpenSearchDelegate(INode node, ObjectRef<bool> result);
	public delegate void NodesDelegate(INodeCollection nodes);
	public delegate void NodeDelegate(INode node);
	public delegate void SaveCaseAsDelegate(ObjectRef<bool> result);
	public delegate void StartIndexingDelegate(INodeCollection nodes, IndexingOptions indexingOptions);
	public delegate void ExportDataDelegate(INode node, INodeCollection nodes);
	public delegate void EnableExportDelegate(bool enable);
	public delegate void ExportSearchResultsDelegate(List<SearchResultData> results);
	public delegate void TextDelegate(string text);
	public delegate void NodeParametersDelegate(NEMX_MessageNode node, Dictionary<string, string> param);
	public delegate void SelectChatMessageDelegate(IChatMessageNode node, Dictionary<string, string> param);
	public delegate void NodeNavigationFinishedDelegate(object sender, INode node, Dictionary<string, string> param);
	public delegate void PropertiesSelectExifItemDelegate(string category, string name);

	#endregion

	/// <summary>
	/// The program's event hub: the controls call an OnXxx, the main window handles the event.
	/// An event nobody handles does nothing.
	/// </summary>
	public static class ExplorerManager
	{
		#region Events

		public static event ProcessExceptionDelegate ProcessException;
		public static event CanOpenSearchDelegate CanOpenSearch;
		public static event NodesDelegate OpenSearch;
		public static event SaveCaseAsDelegate SaveCaseAs;
		public static event StartIndexingDelegate StartIndexing;
		public static event NodesDelegate ClearIndexing;
		public static event NodeDelegate ShowSortedFiles;
		public static event ExportDataDelegate ExportData;
		public static event EventHandler Print;
		public static event EventHandler CreateListing;
		public static event EnableExportDelegate EnableExport;
		public static event ExportSearchResultsDelegate ExportSearchResults;
		public static event TextDelegate OpenURL;
		public static event NodeParametersDelegate ParseMailContentParametersWithSelect;
		public static event SelectChatMessageDelegate SelectChatMessage;
		public static event NodeNavigationFinishedDelegate NodeNavigationFinished;
		public static event PropertiesSelectExifItemDelegate PropertiesSelectExifItem;
		public static event TextDelegate PropertiesSelectItemByStreamName;

		#endregion

		#region Raising

		/// <summary>
		/// Traces the exception, then hands it to the window that shows it.
		/// </summary>
		public static void OnProcessException(Exception ex)
		{
			Trace.WriteLine(ex);
			ProcessExceptionDelegate handler = ProcessException;
			if (handler != null)
			{
				handler(ex);
			}
		}

		/// <summary>
		/// The handler sets result to true when the node can be searched.
		/// </summary>
		public static void OnCanOpenSearch(INode node, ObjectRef<bool> result)
		{
			CanOpenSearchDelegate handler = CanOpenSearch;
			if (handler != null)
			{
				handler(node, result);
			}
		}

		public static void OnOpenSearch(INodeCollection nodes)
		{
			NodesDelegate handler = OpenSearch;
			if (handler != null)
			{
				handler(nodes);
			}
		}

		public static void OnOpenSearch(INode node)
		{
			OnOpenSearch(new INodeCollection(node));
		}

		/// <summary>
		/// The handler saves the case, asking where when it has no file yet, and clears result
		/// when it was not saved.
		/// </summary>
		public static void OnSaveCaseAs(ObjectRef<bool> result)
		{
			SaveCaseAsDelegate handler = SaveCaseAs;
			if (handler != null)
			{
				handler(result);
			}
		}

		/// <summary>
		/// nodes are the nodes to index, indexingOptions what the file sorting wizard chose; the
		/// handler starts the indexing of the nodes with those options.
		/// </summary>
		public static void OnStartIndexing(INodeCollection nodes, IndexingOptions indexingOptions)
		{
			StartIndexingDelegate handler = StartIndexing;
			if (handler != null)
			{
				handler(nodes, indexingOptions);
			}
		}

		public static void OnClearIndexing(INodeCollection nodes)
		{
			NodesDelegate handler = ClearIndexing;
			if (handler != null)
			{
				handler(nodes);
			}
		}

		public static void OnShowSortedFiles(INode node)
		{
			NodeDelegate handler = ShowSortedFiles;
			if (handler != null)
			{
				handler(node);
			}
		}

		/// <summary>
		/// Exports the nodes (a selection), or node alone when there are none.
		/// </summary>
		public static void OnExportData(INode node, INodeCollection nodes)
		{
			ExportDataDelegate handler = ExportData;
			if (handler != null)
			{
				handler(node, nodes);
			}
		}

		public static void OnExportData(INode node)
		{
			OnExportData(node, null);
		}

		public static void OnPrint(object sender, EventArgs e)
		{
			EventHandler handler = Print;
			if (handler != null)
			{
				handler(sender, e);
			}
		}

		public static void OnCreateListing(object sender, EventArgs e)
		{
			EventHandler handler = CreateListing;
			if (handler != null)
			{
				handler(sender, e);
			}
		}

		public static void OnEnableExport(bool enable)
		{
			EnableExportDelegate handler = EnableExport;
			if (handler != null)
			{
				handler(enable);
			}
		}

		public static void OnExportSearchResults(List<SearchResultData> results)
		{
			ExportSearchResultsDelegate handler = ExportSearchResults;
			if (handler != null)
			{
				handler(results);
			}
		}

		public static void OnOpenURL(string url)
		{
			TextDelegate handler = OpenURL;
			if (handler != null)
			{
				handler(url);
			}
		}

		/// <summary>
		/// node is the mail message reached by navigation; param holds the URL's parameters.
		/// </summary>
		public static void OnParseMailContentParametersWithSelect(NEMX_MessageNode node, Dictionary<string, string> param)
		{
			NodeParametersDelegate handler = ParseMailContentParametersWithSelect;
			if (handler != null)
			{
				handler(node, param);
			}
		}

		public static void OnSelectChatMessage(IChatMessageNode node, Dictionary<string, string> param)
		{
			SelectChatMessageDelegate handler = SelectChatMessage;
			if (handler != null)
			{
				handler(node, param);
			}
		}

		public static void OnNodeNavigationFinished(object sender, INode node, Dictionary<string, string> param)
		{
			NodeNavigationFinishedDelegate handler = NodeNavigationFinished;
			if (handler != null)
			{
				handler(sender, node, param);
			}
		}

		public static void OnPropertiesSelectExifItem(string category, string name)
		{
			PropertiesSelectExifItemDelegate handler = PropertiesSelectExifItem;
			if (handler != null)
			{
				handler(category, name);
			}
		}

		public static void OnPropertiesSelectItemByStreamName(string stream)
		{
			TextDelegate handler = PropertiesSelectItemByStreamName;
			if (handler != null)
			{
				handler(stream);
			}
		}

		#endregion
	}
}
