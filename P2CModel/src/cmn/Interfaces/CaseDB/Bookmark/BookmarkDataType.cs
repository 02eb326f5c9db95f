namespace cmn.Interfaces.CaseDB.Bookmark
{
	/// <summary>
	/// What a bookmark points at; BDTUnknown (0) when nothing told.
	/// </summary>
	public enum BookmarkDataType
	{
		BDTUnknown = 0,
		BDTFile,
		BDTFolder,
		BDTEmail,
		BDTEvidenceFile,
		BDTSearchResults
	}
}
