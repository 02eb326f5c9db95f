using System;
using System.Collections.Generic;
using System.Threading;
using P2CModel.NativeWrappers;
using P2CModel.Nodes.Storage;
using P2CModel.Nodes.Storage.Case;

namespace P2CModel.NodesLogic
{
	/// <summary>
	/// Opens a node by its URL ("case:/mount point/storage/.../node?query"): it walks the nodes by
	/// their URL names, lets each IURLConvertor that serves the node's type rewrite URL and node,
	/// and reads the query of the URL it ends on (stream, start, len, item) into Parameters.
	/// </summary>
	public class URLNavigator
	{
		public delegate void ReportProgressDelegate(URLNavigator navigator, int percent, string message);
		public delegate void NavigationCompleteDelegate(URLNavigator navigator, INode node);

		private static IURLConvertor[] convertors = new IURLConvertor[] { new ItemSelectURLConvertor() };

		private IURLConvertorParameter urlConvertorParameter;
		private Dictionary<string, string> parameters = new Dictionary<string, string>();
		private volatile bool stopped;

		public event ReportProgressDelegate ReportProgress;
		/// <summary>
		/// Raised by OpenURL with the node, or null when the URL leads nowhere.
		/// </summary>
		public event NavigationCompleteDelegate NavigationComplete;

		public IURLConvertorParameter URLConvertorParameter
		{
			get { return urlConvertorParameter; }
			set { urlConvertorParameter = value; }
		}

		public Dictionary<string, string> Parameters
		{
			get { return parameters; }
		}

		/// <summary>
		/// Opens the URL in the tree of the active case on a thread of its own.
		/// </summary>
		public void OpenURL(string url)
		{
			Thread thread = new Thread(new ParameterizedThreadStart(OpenURLRun));
			thread.IsBackground = true;
			thread.Start(url);
		}

		private void OpenURLRun(object obj)
		{
			INode node = null;
			try
			{
				string url = (string)obj;
				INode caseNode = Model.Model.MainModel.ActiveCase.CaseNode;
				if (url.StartsWith(caseNode.URLName))
				{
					node = NavigateURLEnding(url.Substring(caseNode.URLName.Length), caseNode);
				}
			}
			catch (Exception ex)
			{
				Model.Model.MainModel.OnProcessException(ex);
			}
			NavigationCompleteDelegate handler = NavigationComplete;
			if (!stopped && handler != null)
			{
				handler(this, node);
			}
		}

		/// <summary>
		/// Follows the rest of a URL ("/child/grandchild?query", or only a query) from a node.
		/// </summary>
		public INode NavigateURLEnding(string urlEnding, INode node)
		{
			parameters.Clear();
			string path = urlEnding == null ? "" : urlEnding;
			string query = "";
			int queryStart = path.IndexOf('?');
			if (queryStart >= 0)
			{
				query = path.Substring(queryStart);
				path = path.Substring(0, queryStart);
			}
			string[] names = path.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
			for (int i = 0; i < names.Length && node != null; i++)
			{
				if (stopped)
				{
					return null;
				}
				OnReportProgress(100 * i / names.Length, names[i]);
				node = FindChild(node, names[i]);
			}
			if (node == null)
			{
				return null;
			}
			string url = node.URL + query;
			foreach (IURLConvertor convertor in convertors)
			{
				if (Array.IndexOf(convertor.NodeTypes, node.GetType()) >= 0)
				{
					convertor.Convert(ref url, ref node, urlConvertorParameter);
				}
			}
			queryStart = url.IndexOf('?');
			if (queryStart >= 0)
			{
				foreach (string pair in url.Substring(queryStart + 1).Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
				{
					int separator = pair.IndexOf('=');
					if (separator > 0)
					{
						parameters[pair.Substring(0, separator)] = pair.Substring(separator + 1);
					}
				}
			}
			return node;
		}

		/// <summary>
		/// Stops an OpenURL without waiting for it; it then raises nothing more.
		/// </summary>
		public void StopNavigationAsynch()
		{
			stopped = true;
		}

		/// <summary>
		/// The child of the node, read first, with this URL name in any case; null when none.
		/// </summary>
		internal static INode FindChild(INode node, string urlName)
		{
			node.Read();
			lock (node.Nodes)
			{
				foreach (INode child in node.Nodes)
				{
					if (string.Equals(child.URLName, urlName, StringComparison.OrdinalIgnoreCase))
					{
						return child;
					}
				}
			}
			return null;
		}

		private void OnReportProgress(int percent, string message)
		{
			ReportProgressDelegate handler = ReportProgress;
			if (handler != null)
			{
				handler(this, percent, message);
			}
		}

		/// <summary>
		/// Opens the storage at a URL apart from the node tree: a copy of the mount point's root
		/// storage, then each child by name. The caller owns the storage (null if there is none)
		/// and disposes objectsToDispose, the storages opened on the way, once done with it.
		/// </summary>
		public static StorageWrapper OpenStorageByURL(string url, out List<IDisposable> objectsToDispose)
		{
			objectsToDispose = new List<IDisposable>();
			MountPointNode mountPoint = NodeUtils.GetMountPointByURL(url);
			if (mountPoint == null)
			{
				return null;
			}
			mountPoint.Read();
			StorageWrapper storage = ((StorageNode)mountPoint.Nodes[0]).Storage.Clone();
			string[] parts = url.Split('?')[0].Split('/');
			for (int i = 3; i < parts.Length && storage != null; i++)
			{
				objectsToDispose.Add(storage);
				storage = storage.OpenStorage(parts[i]);
			}
			return storage;
		}

		public static void ClearObjectsToDispose(List<IDisposable> objectsToDispose)
		{
			if (objectsToDispose != null)
			{
				foreach (IDisposable obj in objectsToDispose)
				{
					obj.Dispose();
				}
				objectsToDispose.Clear();
			}
		}
	}
}
