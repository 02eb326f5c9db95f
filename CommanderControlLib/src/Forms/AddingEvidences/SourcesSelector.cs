using System.Collections.Generic;
using System.Windows.Forms;
using Common;
using P2CModel.NativeWrappers;
using P2CModel.PluginContexts;
using UtilsLib.Generic;

namespace CommanderControlLib.Forms.AddingEvidences
{
	/// <summary>
	/// Asks the user for the sources of one evidence type and keeps those its plugin can mount.
	/// </summary>
	public class SourcesSelector
	{
		private TypeListItem item;
		private Connection connection;
		private Form owner;
		private ObjectRef<bool> synClosed;

		public SourcesSelector(TypeListItem item, Connection connection, Form owner, ObjectRef<bool> synClosed)
		{
			this.item = item;
			this.connection = connection;
			this.owner = owner;
			this.synClosed = synClosed;
		}

		/// <summary>
		/// A folder for stFolderPath, a file for stFilePath, one or more files for stSelect. A
		/// source the plugin refuses is named in a warning and left out; cancelling, or the owner
		/// closing, gives an empty list.
		/// </summary>
		public List<string> GetSources()
		{
			List<string> chosen = new List<string>();
			if (item.sourceType == SourceType.stFolderPath)
			{
				FolderBrowserDialog dlg = new FolderBrowserDialog();
				dlg.SelectedPath = Config.LastEvidenceFolder;
				if (dlg.ShowDialog(owner) == DialogResult.OK)
				{
					chosen.Add(dlg.SelectedPath);
				}
			}
			else
			{
				OpenFileDialog dlg = new OpenFileDialog();
				dlg.Multiselect = item.sourceType == SourceType.stSelect;
				if (dlg.ShowDialog(owner) == DialogResult.OK)
				{
					chosen.AddRange(dlg.FileNames);
				}
			}

			List<string> sources = new List<string>();
			using (UserContext context = new UserContext(connection))
			{
				foreach (string source in chosen)
				{
					if (connection.StorageProcessor.CanMountSource(context, source, 0, item.pluginId))
					{
						sources.Add(source);
					}
					else
					{
						MessageBox.Show(owner, string.Format(ResourceManager.GetMessage("NewEvidenceForm.SourceNotSupported"), source, item.Text),
							ResourceManager.GetHeader("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
					}
				}
			}

			lock (synClosed)
			{
				if (synClosed.Value)
				{
					sources.Clear();
				}
			}
			return sources;
		}
	}
}
