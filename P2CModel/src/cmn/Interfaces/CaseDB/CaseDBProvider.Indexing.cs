using System;
using System.Collections.Generic;
using P2CModel.Nodes.Types;

namespace cmn.Interfaces.CaseDB
{
	/// <summary>
	/// The index results of the case, one per file URL, under SyncTaskData.
	/// </summary>
	public partial class CaseDBProvider
	{
		/// <summary>
		/// The index results by URL, made on first use from the case data.
		/// </summary>
		private Dictionary<string, IndexResult> indexResultsByURL;

		private Dictionary<string, IndexResult> IndexResultsByURL
		{
			get
			{
				if (indexResultsByURL == null)
				{
					indexResultsByURL = new Dictionary<string, IndexResult>();
					foreach (IndexResult result in data.IndexResults)
					{
						indexResultsByURL[result.URL] = result;
					}
				}
				return indexResultsByURL;
			}
		}

		/// <summary>
		/// Keeps the result in place of the one its URL had.
		/// </summary>
		public void SetIndexResult(IndexResult result)
		{
			lock (syncTaskData)
			{
				IndexResult old;
				if (IndexResultsByURL.TryGetValue(result.URL, out old))
				{
					data.IndexResults.Remove(old);
				}
				data.IndexResults.Add(result);
				IndexResultsByURL[result.URL] = result;
			}
		}

		/// <summary>
		/// The result of the file at the URL, or null when it is not indexed.
		/// </summary>
		public IndexResult GetIndexResult(string url)
		{
			lock (syncTaskData)
			{
				IndexResult result;
				IndexResultsByURL.TryGetValue(url, out result);
				return result;
			}
		}

		/// <summary>
		/// Removes the results of the URL and of all URLs below it.
		/// </summary>
		public void RemoveIndexResults(string url)
		{
			lock (syncTaskData)
			{
				data.IndexResults.RemoveAll(delegate(IndexResult result)
				{
					if (!IsBelow(result, url))
					{
						return false;
					}
					IndexResultsByURL.Remove(result.URL);
					return true;
				});
			}
		}

		/// <summary>
		/// The sorted files view: the results of the URL and of all URLs below it, by type.
		/// </summary>
		public SortedDictionary<string, List<IndexResult>> GetSortedFiles(string url)
		{
			SortedDictionary<string, List<IndexResult>> sorted = new SortedDictionary<string, List<IndexResult>>();
			lock (syncTaskData)
			{
				foreach (IndexResult result in data.IndexResults)
				{
					if (!IsBelow(result, url))
					{
						continue;
					}
					if (!sorted.ContainsKey(result.Type))
					{
						sorted.Add(result.Type, new List<IndexResult>());
					}
					sorted[result.Type].Add(result);
				}
			}
			return sorted;
		}

		private static bool IsBelow(IndexResult result, string url)
		{
			return result.URL == url || result.URL.StartsWith(url + "/", StringComparison.Ordinal);
		}
	}

	public partial class CaseDBData
	{
		public List<IndexResult> IndexResults = new List<IndexResult>();
	}
}
