using System;
using System.Collections.Generic;

namespace cmn.Interfaces.CaseDB
{
	/// <summary>
	/// A hash list of the case: MD5s by group, and when the list was last modified.
	/// </summary>
	public class HashListData
	{
		public string Name = "";
		public DateTime LastModified;
		public List<HashData> Hashes = new List<HashData>();
	}

	public class HashData
	{
		public string Group = "";
		public string MD5 = "";
		public string Description = "";
	}
}
