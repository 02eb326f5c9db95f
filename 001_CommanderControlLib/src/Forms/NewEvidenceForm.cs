using System.Windows.Forms;

namespace CommanderControlLib.Forms
{
	/// <summary>
	/// The dialog that adds evidence of any kind; MountPointThread refreshes it after a mount
	/// that the system refused.
	/// </summary>
	public class NewEvidenceForm : Form
	{
		/// <summary>
		/// Shows the dialog anew, so that what changed since it opened is seen.
		/// </summary>
		public virtual void ManualRefresh()
		{
			Refresh();
		}
	}
}
