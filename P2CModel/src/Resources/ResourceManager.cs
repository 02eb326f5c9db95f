using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace P2CModel.Resources
{
	/// <summary>
	/// Text of the program: headers and messages read from the strings file shipped inside
	/// P2CModel. A line "[Headers]" or "[Messages]" starts a section, every other line is
	/// "key=value".
	/// </summary>
	public class ResourceManager
	{
		private Dictionary<string, string> headers = new Dictionary<string, string>();
		private Dictionary<string, string> messages = new Dictionary<string, string>();

		public ResourceManager()
		{
			Dictionary<string, string> section = headers;
			using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("P2CModel.Resources.Strings.txt"))
			using (StreamReader reader = new StreamReader(stream))
			{
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					if (line == "[Headers]")
					{
						section = headers;
					}
					else if (line == "[Messages]")
					{
						section = messages;
					}
					else
					{
						int separator = line.IndexOf('=');
						if (separator > 0)
						{
							section[line.Substring(0, separator)] = line.Substring(separator + 1).Replace("\\n", "\n").Replace("\\t", "\t");
						}
					}
				}
			}
		}

		/// <summary>
		/// A key that the file lacks comes back as itself.
		/// </summary>
		public string GetHeader(string key)
		{
			string value;
			if (headers.TryGetValue(key, out value))
			{
				return value;
			}
			return key;
		}

		public string GetMessage(string key)
		{
			string value;
			if (messages.TryGetValue(key, out value))
			{
				return value;
			}
			return key;
		}
	}
}
