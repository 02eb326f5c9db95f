using P2CModel.Model;

namespace Common
{
	/// <summary>
	/// The program's text, read from the model's strings file; a key the file lacks comes back
	/// as itself.
	/// </summary>
	public static class ResourceManager
	{
		public static string GetHeader(string key)
		{
			return Model.MainModel.ResourceManager.GetHeader(key);
		}

		/// <summary>
		/// A window title: the header followed by the program's name.
		/// </summary>
		public static string GetHeaderExt(string key)
		{
			return GetHeader(key) + " - " + GetHeader("ProgramName");
		}

		public static string GetMessage(string key)
		{
			return Model.MainModel.ResourceManager.GetMessage(key);
		}
	}
}
