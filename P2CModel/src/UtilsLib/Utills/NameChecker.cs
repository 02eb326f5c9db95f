using System.IO;

namespace UtilsLib.Utills
{
	/// <summary>
	/// Path names built from parts.
	/// </summary>
	public static class NameChecker
	{
		/// <summary>
		/// Appends name to path; a separator that name starts with does not make it a root.
		/// </summary>
		public static string PathCombine(string path, string name)
		{
			return Path.Combine(path, name.TrimStart('\\', '/'));
		}
	}
}
