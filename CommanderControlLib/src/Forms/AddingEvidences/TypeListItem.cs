using System.Windows.Forms;
using Common;

namespace CommanderControlLib.Forms.AddingEvidences
{
	/// <summary>
	/// How the sources of an evidence type are chosen.
	/// </summary>
	public enum SourceType
	{
		stFolderPath,
		stFilePath,
		stSelect
	}

	/// <summary>
	/// An evidence type in the type list: its header, icon and how its sources are chosen.
	/// </summary>
	public class TypeListItem : ListViewItem
	{
		public string pluginId;
		public string description;
		public SourceType sourceType;

		public TypeListItem(string pluginId, string headerKey, string description, string iconName, SourceType sourceType)
			: base(ResourceManager.GetHeader(headerKey), ImageKeeper.GetIconIndex(iconName))
		{
			this.pluginId = pluginId;
			this.description = description;
			this.sourceType = sourceType;
		}
	}
}
