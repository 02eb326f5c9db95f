using System.Collections.Generic;
using cmn.Interfaces.CaseDB;
using cmn.Interfaces.CaseDB.Bookmark;
using P2CModel.NodesLogic;

namespace P2CModel.Nodes
{
	/// <summary>
	/// A folder of the case's bookmarks; its children are its sub-folders. What it holds lives in
	/// the case data, so it is saved with the case.
	/// </summary>
	public class BookmarkFolderNode : BaseContainerNode
	{
		private BookmarkFolderData folder;
		private CaseDBProvider provider;

		public BookmarkFolderNode(INode parent, BookmarkFolderData folder, CaseDBProvider provider)
			: base(parent)
		{
			this.folder = folder;
			this.provider = provider;
			foreach (BookmarkFolderData subFolder in folder.Folders)
			{
				Nodes.Add(new BookmarkFolderNode(this, subFolder, provider));
			}
		}

		/// <summary>
		/// The root folder is the case's "Bookmarks".
		/// </summary>
		public override string Name
		{
			get { return Parent == null ? resourceManager.GetHeader("Nodes.Bookmarks") : folder.Name; }
		}

		public override NodeCategory Category
		{
			get { return NodeCategory.Case; }
		}

		public List<BookmarkData> Bookmarks
		{
			get { return folder.Bookmarks; }
		}

		public BookmarkFolderNode AddFolder(string name)
		{
			BookmarkFolderData subFolder = new BookmarkFolderData();
			subFolder.Name = name;
			lock (provider.SyncTaskData)
			{
				folder.Folders.Add(subFolder);
			}
			BookmarkFolderNode node = new BookmarkFolderNode(this, subFolder, provider);
			lock (Nodes)
			{
				Nodes.Add(node);
			}
			OnInsert(node);
			return node;
		}

		public void AddBookmark(string name, string url, string description, string data, string source,
			BookmarkDataType type, List<KeyPair> properties)
		{
			BookmarkData bookmark = new BookmarkData();
			bookmark.Name = name;
			bookmark.URL = url;
			bookmark.Description = description;
			bookmark.Data = data;
			bookmark.Source = source;
			bookmark.Type = type;
			bookmark.Properties = properties;
			lock (provider.SyncTaskData)
			{
				folder.Bookmarks.Add(bookmark);
			}
		}

		/// <summary>
		/// A bookmark of no known type and without properties.
		/// </summary>
		public void AddBookmark(string name, string url, string description, string data, string source)
		{
			AddBookmark(name, url, description, data, source, BookmarkDataType.BDTUnknown, new List<KeyPair>());
		}

		protected override IReader CreateReader()
		{
			return new LeafNodeReader(this);
		}
	}
}
