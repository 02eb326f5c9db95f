using System.Collections.Generic;

namespace cmn.Interfaces.CaseDB.Bookmark
{
	/// <summary>
	/// One bookmark: where it points (URL), what it shows (Data), where it was made (Source).
	/// </summary>
	public class BookmarkData
	{
		public string Name;
		public string URL;
		public string Description;
		public string Data;
		public string Source;
		public BookmarkDataType Type;
		public List<KeyPair> Properties = new List<KeyPair>();
	}

	/// <summary>
	/// A bookmark folder: its sub-folders and its bookmarks.
	/// </summary>
	public class BookmarkFolderData
	{
		public string Name = "";
		public List<BookmarkFolderData> Folders = new List<BookmarkFolderData>();
		public List<BookmarkData> Bookmarks = new List<BookmarkData>();
	}
}
