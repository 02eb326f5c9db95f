namespace P2CModel.Nodes.Types
{
	/// <summary>
	/// What indexing found for one file: its name, its MD5, its type (the plugin that detects its
	/// content, else its extension) and the URL of its node as the case data keeps it.
	/// </summary>
	public class IndexResult
	{
		public string Name = "";
		public string MD5 = "";
		public string URL = "";
		public string Type = "";
	}
}
