using System.Collections.Generic;
using cmn.Interfaces.CaseDB.Bookmark;

namespace cmn.Interfaces.CaseDB
{
	/// <summary>
	/// The case's own data: its info, its bookmarks, its hash lists and the evidence it mounts.
	/// Whoever changes them locks SyncTaskData, which Save holds while it writes.
	/// </summary>
	public partial class CaseDBProvider
	{
		public CaseInfo Info
		{
			get { return data.Info; }
		}

		public BookmarkFolderData Bookmarks
		{
			get { return data.Bookmarks; }
		}

		public List<HashListData> HashLists
		{
			get { return data.HashLists; }
		}

		public List<MountPointData> MountPoints
		{
			get { return data.MountPoints; }
		}
	}

	public partial class CaseDBData
	{
		public CaseInfo Info = new CaseInfo();
		public BookmarkFolderData Bookmarks = new BookmarkFolderData();
		public List<HashListData> HashLists = new List<HashListData>();
		public List<MountPointData> MountPoints = new List<MountPointData>();
	}
}
