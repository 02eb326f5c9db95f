using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using CommanderControlLib;

namespace Common
{
	/// <summary>
	/// The settings the controls read, with plain defaults, kept as key=value lines in a settings
	/// file under the user's application data.
	/// </summary>
	public static class Config
	{
		private static string fileName = Path.Combine(Path.Combine(
			Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Security"), "Config.txt");
		private static Dictionary<string, string> values = new Dictionary<string, string>();

		/// <summary>
		/// The search results follow the colour and font size options; nothing changes them while
		/// the program runs, so these are not raised.
		/// </summary>
		public static event ColorOptionsChangedDelegate ColorOptionsChanged;
		public static event FontSizeOptionsChangedDelegate FontSizeOptionsChanged;

		static Config()
		{
			if (File.Exists(fileName))
			{
				foreach (string line in File.ReadAllLines(fileName))
				{
					int separator = line.IndexOf('=');
					if (separator > 0)
					{
						values[line.Substring(0, separator)] = line.Substring(separator + 1);
					}
				}
			}
		}

		#region Settings

		/// <summary>
		/// The folder the last evidence search ran in.
		/// </summary>
		public static string LastEvidenceFolder
		{
			get { return Get("LastEvidenceFolder", ""); }
			set { Set("LastEvidenceFolder", value); }
		}

		/// <summary>
		/// Where acquired and exported data goes first.
		/// </summary>
		public static string AcquiringFolder
		{
			get { return Get("AcquiringFolder", Environment.GetFolderPath(Environment.SpecialFolder.Personal)); }
		}

		public static int SearchResultsItemsOnPage
		{
			get { return int.Parse(Get("SearchResultsItemsOnPage", "100")); }
			set { Set("SearchResultsItemsOnPage", value.ToString()); }
		}

		/// <summary>
		/// Milliseconds between two refreshes of the search results.
		/// </summary>
		public static int SearchResultsRefreshInterval
		{
			get { return int.Parse(Get("SearchResultsRefreshInterval", "500")); }
		}

		/// <summary>
		/// Milliseconds a selection must stay before its node is shown.
		/// </summary>
		public static int SelectionDelay
		{
			get { return int.Parse(Get("SelectionDelay", "300")); }
		}

		/// <summary>
		/// How many search results are inserted into the tree at once.
		/// </summary>
		public static int SearchInsertResultsToAdd
		{
			get { return int.Parse(Get("SearchInsertResultsToAdd", "100")); }
		}

		public static Color BackColor
		{
			get { return Color.FromArgb(int.Parse(Get("BackColor", SystemColors.Window.ToArgb().ToString()))); }
		}

		public static float FontSize
		{
			get { return float.Parse(Get("FontSize", "8.25"), System.Globalization.CultureInfo.InvariantCulture); }
		}

		#endregion

		#region Private

		private static string Get(string key, string defaultValue)
		{
			lock (values)
			{
				string value;
				return values.TryGetValue(key, out value) ? value : defaultValue;
			}
		}

		/// <summary>
		/// Keeps the value and writes every setting back to the file.
		/// </summary>
		private static void Set(string key, string value)
		{
			lock (values)
			{
				values[key] = value;
				List<string> lines = new List<string>();
				foreach (KeyValuePair<string, string> pair in values)
				{
					lines.Add(pair.Key + "=" + pair.Value);
				}
				Directory.CreateDirectory(Path.GetDirectoryName(fileName));
				File.WriteAllLines(fileName, lines.ToArray());
			}
		}

		#endregion
	}
}
