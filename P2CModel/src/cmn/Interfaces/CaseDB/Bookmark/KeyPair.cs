namespace cmn.Interfaces.CaseDB.Bookmark
{
	/// <summary>
	/// A named value that a bookmark keeps beside its data.
	/// </summary>
	public class KeyPair
	{
		public string Key;
		public string Value;
	}
}
