using System.Collections.Generic;
using System.Xml.Serialization;
using UtilsLib.Utills;

namespace P2CModel.Tasks
{
	/// <summary>
	/// One result of a search: a node whose streams hold the keyword, with the hits of each stream.
	/// It is kept with the case as the XML text of a TaskData, whose id becomes its Id.
	/// </summary>
	public class SearchResultData
	{
		private int id;
		private string url;
		private string path;
		private string name;
		private string type;
		private List<SubUrlData> subUrls = new List<SubUrlData>();

		[XmlIgnore]
		public int Id
		{
			get { return id; }
			set { id = value; }
		}

		/// <summary>
		/// The node's URL.
		/// </summary>
		public string Url
		{
			get { return url; }
			set { url = value; }
		}

		/// <summary>
		/// The path of the node's storage.
		/// </summary>
		public string Path
		{
			get { return path; }
			set { path = value; }
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		/// <summary>
		/// The storage type.
		/// </summary>
		public string Type
		{
			get { return type; }
			set { type = value; }
		}

		public List<SubUrlData> SubUrls
		{
			get { return subUrls; }
			set { subUrls = value; }
		}

		public static SearchResultData Deserialize(string data)
		{
			return Serializer<SearchResultData>.Deserialize(data);
		}
	}

	/// <summary>
	/// The hits in one stream: SubUrl is the URL they are opened at (the result's URL, or one below
	/// it).
	/// </summary>
	public class SubUrlData
	{
		private string subUrl;
		private string streamName;
		private List<SearchPosition> positions = new List<SearchPosition>();

		public string SubUrl
		{
			get { return subUrl; }
			set { subUrl = value; }
		}

		public string StreamName
		{
			get { return streamName; }
			set { streamName = value; }
		}

		public List<SearchPosition> Positions
		{
			get { return positions; }
			set { positions = value; }
		}
	}

	/// <summary>
	/// A hit: its byte offset in the stream and its length in bytes.
	/// </summary>
	public class SearchPosition
	{
		private long position;
		private int length;

		public long Position
		{
			get { return position; }
			set { position = value; }
		}

		public int Length
		{
			get { return length; }
			set { length = value; }
		}
	}
}
