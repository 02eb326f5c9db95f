using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using cmn.Interfaces.CaseDB;
using P2CModel.NativeWrappers;
using P2CModel.NodesLogic;
using P2CModel.PluginContexts;
using P2CModel.Resources;
using P2CModel.Tasks;
using P2CModel.Tasks.Helpers;

namespace P2CModel.Reports
{
	/// <summary>
	/// The results of a finished search as a plain HTML page: each result with its URL, name and
	/// type, and the hits of each stream with the bytes around them. The investigator is named
	/// when IncludeInfo is set; with ExportFiles each result is exported (by the export plugin
	/// ExportType, none for a plain copy) into the folder "report name_files" beside the page.
	/// </summary>
	public class HTMLSearchResultReport : BaseReport
	{
		private static ResourceManager resourceManager = Model.Model.MainModel.ResourceManager;

		private ISearchProcessor searchProcessor;
		private bool exportFiles;
		private bool includeInfo;
		private CaseInfo investigatorInfo;
		private string exportType;
		private int contextBefore;
		private int contextAfter;
		private List<Type> usedSearchParamsTypes = new List<Type>();

		#region Properties

		public ISearchProcessor SearchProcessor
		{
			get { return searchProcessor; }
			set { searchProcessor = value; }
		}

		public bool ExportFiles
		{
			get { return exportFiles; }
			set { exportFiles = value; }
		}

		public bool IncludeInfo
		{
			get { return includeInfo; }
			set { includeInfo = value; }
		}

		public CaseInfo InvestigatorInfo
		{
			get { return investigatorInfo; }
			set { investigatorInfo = value; }
		}

		/// <summary>
		/// The plugin the files are exported by; null or empty copies them as they are.
		/// </summary>
		public string ExportType
		{
			get { return exportType; }
			set { exportType = value; }
		}

		/// <summary>
		/// Bytes shown before each hit.
		/// </summary>
		public int ContextBefore
		{
			get { return contextBefore; }
			set { contextBefore = value; }
		}

		/// <summary>
		/// Bytes shown after each hit.
		/// </summary>
		public int ContextAfter
		{
			get { return contextAfter; }
			set { contextAfter = value; }
		}

		/// <summary>
		/// The types of the search parameters the search was made with, as the search control
		/// hands them on; the page names the keyword of the SearchProcessor's starter.
		/// </summary>
		public List<Type> UsedSearchParamsTypes
		{
			get { return usedSearchParamsTypes; }
			set { usedSearchParamsTypes = value; }
		}

		#endregion

		public override void Generate()
		{
			List<SearchResultData> results = SearchHelper.GetAllResults(searchProcessor.Id);
			string filesFolder = Path.GetFileNameWithoutExtension(FilePath) + "_files";
			using (StreamWriter writer = new StreamWriter(FilePath, false, Encoding.UTF8))
			{
				writer.WriteLine("<html><head><meta charset=\"utf-8\"><title>{0}</title></head><body>", Header("Report.Title"));
				writer.WriteLine("<h1>{0}</h1>", Header("Report.Title"));
				if (includeInfo && investigatorInfo != null)
				{
					writer.WriteLine("<p>{0}: {1}</p>", Header("Report.Investigator"), Encode(investigatorInfo.InvestigatorName));
				}
				writer.WriteLine("<p>{0}: {1}<br>{2}: {3}<br>{4}: {5}<br>{6}: {7}</p>",
					Header("Report.Keyword"), Encode(searchProcessor.SearchStarter.Keyword),
					Header("Report.SearchedIn"), Encode(string.Join(", ", new List<string>(searchProcessor.PathsToSearchIn).ToArray())),
					Header("Report.Results"), results.Count, Header("Report.Hits"), searchProcessor.HitsCount);
				foreach (SearchResultData result in results)
				{
					writer.WriteLine("<h2>{0}</h2>", Encode(result.Name));
					writer.Write("<p>{0}: {1}<br>{2}: {3}", Header("Report.URL"), Encode(result.Url), Header("Report.Type"), Encode(result.Type));
					if (exportFiles)
					{
						Export(result, Path.Combine(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(FilePath)), filesFolder), result.Id.ToString()));
						string link = Encode(filesFolder + "/" + result.Id);
						writer.Write("<br>{0}: <a href=\"{1}\">{1}</a>", Header("Report.ExportedFiles"), link);
					}
					writer.WriteLine("</p>");
					foreach (SubUrlData subUrl in result.SubUrls)
					{
						writer.WriteLine("<h3>{0} ({1})</h3>", Encode(subUrl.StreamName), Encode(subUrl.SubUrl));
						writer.WriteLine("<table border=\"1\"><tr><th>{0}</th><th>{1}</th></tr>", Header("Report.Position"), Header("Report.Context"));
						WriteHits(writer, subUrl);
						writer.WriteLine("</table>");
					}
				}
				writer.WriteLine("</body></html>");
			}
		}

		/// <summary>
		/// A row for each hit; the context is left empty when the stream cannot be opened now.
		/// </summary>
		private void WriteHits(StreamWriter writer, SubUrlData subUrl)
		{
			List<IDisposable> objectsToDispose;
			StorageWrapper storage = URLNavigator.OpenStorageByURL(subUrl.SubUrl, out objectsToDispose);
			try
			{
				using (StreamWrapper stream = storage == null ? null : storage.OpenStream(subUrl.StreamName, true))
				{
					foreach (SearchPosition position in subUrl.Positions)
					{
						writer.WriteLine("<tr><td>{0}</td><td>{1}</td></tr>", position.Position,
							stream == null ? "" : Context((RandomStreamWrapper)stream, position));
					}
				}
			}
			finally
			{
				if (storage != null)
				{
					storage.Dispose();
				}
				URLNavigator.ClearObjectsToDispose(objectsToDispose);
			}
		}

		/// <summary>
		/// ContextBefore bytes, the hit in bold and ContextAfter bytes, as far as the stream has
		/// them; bytes other than printable ASCII show as dots.
		/// </summary>
		private string Context(RandomStreamWrapper stream, SearchPosition position)
		{
			long start = Math.Max(0, position.Position - contextBefore);
			int before = (int)(position.Position - start);
			byte[] buffer = new byte[before + position.Length + contextAfter];
			int read = 0;
			int count;
			stream.Position = start;
			while (read < buffer.Length && (count = stream.Read(buffer, read, buffer.Length - read)) > 0)
			{
				read += count;
			}
			int after = before + position.Length;
			return Text(buffer, 0, before, read) + "<b>" + Text(buffer, before, after, read) + "</b>" + Text(buffer, after, buffer.Length, read);
		}

		private static string Text(byte[] buffer, int from, int to, int read)
		{
			StringBuilder text = new StringBuilder();
			for (int i = from; i < to && i < read; i++)
			{
				text.Append(buffer[i] >= 32 && buffer[i] < 127 ? (char)buffer[i] : '.');
			}
			return Encode(text.ToString());
		}

		/// <summary>
		/// Exports the result's storage through its connection into the target folder; a result
		/// whose evidence is not mounted now is left out.
		/// </summary>
		private void Export(SearchResultData result, string target)
		{
			List<IDisposable> objectsToDispose;
			StorageWrapper storage = URLNavigator.OpenStorageByURL(result.Url, out objectsToDispose);
			try
			{
				if (storage == null)
				{
					return;
				}
				Connection connection = NodeUtils.GetConnectionByURL(result.Url);
				using (UserContext context = new UserContext(connection))
				using (StorageContainer options = new StorageContainer())
				using (EnumObserver observer = new EnumObserver())
				{
					connection.ExportProcessor.ExportByPathDirect(context, exportType, new List<StorageWrapper>(new StorageWrapper[] { storage }),
						new List<string>(new string[] { "" }), options, target, observer, new List<string>());
				}
			}
			finally
			{
				if (storage != null)
				{
					storage.Dispose();
				}
				URLNavigator.ClearObjectsToDispose(objectsToDispose);
			}
		}

		private static string Header(string key)
		{
			return Encode(resourceManager.GetHeader(key));
		}

		private static string Encode(string text)
		{
			return WebUtility.HtmlEncode(text);
		}
	}
}
