/*
 * Lets the user type or browse to one folder or file and checks that it exists. It then remembers
 * the path as the last evidence folder and starts a MountPointThread on the local connection. The
 * form is disabled while that runs, and closing it raises the synClosed flag that the thread is
 * given.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Common;
using P2CModel.Nodes.Storage;
using UtilsLib.Generic;

namespace CommanderControlLib.Forms
{
	/// <summary>
	/// The dialog that adds evidence of any kind: a folder or file mounted as it is, through
	/// MountPointThread, which refreshes it after a mount that the system refused.
	/// </summary>
	public class NewEvidenceForm : Form
	{
		private TextBox textBoxPath = new TextBox();
		/// <summary>
		/// This is the same object that MountPointThread receives. It is set to true under its own
		/// lock in OnFormClosing, and readers lock it too, as SourcesSelector does.
		/// </summary>
		private ObjectRef<bool> synClosed = new ObjectRef<bool>(false);

		public NewEvidenceForm()
		{
			Text = ResourceManager.GetHeader("NewEvidenceForm.AddEvidence");
			ClientSize = new System.Drawing.Size(460, 70);
			textBoxPath.SetBounds(10, 10, 350, 22);
			textBoxPath.Text = Config.LastEvidenceFolder;
			Button buttonBrowse = new Button();
			buttonBrowse.SetBounds(370, 8, 80, 24);
			buttonBrowse.Text = ResourceManager.GetHeader("SearchControl.buttonBrowse");
			buttonBrowse.Click += new EventHandler(buttonBrowse_Click);
			Button buttonOK = new Button();
			buttonOK.SetBounds(280, 40, 80, 24);
			buttonOK.Text = ResourceManager.GetHeader("OK");
			buttonOK.Click += new EventHandler(buttonOK_Click);
			Button buttonCancel = new Button();
			buttonCancel.SetBounds(370, 40, 80, 24);
			buttonCancel.Text = ResourceManager.GetHeader("Cancel");
			buttonCancel.DialogResult = DialogResult.Cancel;
			Controls.AddRange(new Control[] { textBoxPath, buttonBrowse, buttonOK, buttonCancel });
			AcceptButton = buttonOK;
			CancelButton = buttonCancel;
		}

		private void buttonBrowse_Click(object sender, EventArgs e)
		{
			using (FolderBrowserDialog dialog = new FolderBrowserDialog())
			{
				dialog.SelectedPath = textBoxPath.Text;
				if (dialog.ShowDialog(this) == DialogResult.OK)
				{
					textBoxPath.Text = dialog.SelectedPath;
				}
			}
		}

		private void buttonOK_Click(object sender, EventArgs e)
		{
			try
			{
				string path = textBoxPath.Text;
				// A path must name an existing folder or file; an empty box fails both checks and
				// only shows the warning.
				if (!Directory.Exists(path) && !File.Exists(path))
				{
					MessageBox.Show(this, ResourceManager.GetMessage("Reports.PathNotValid"), ResourceManager.GetHeader("Warning"),
						MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return;
				}
				// The path is stored before mounting, so the next dialog, and SourcesSelector's
				// folder browser, start from it.
				Config.LastEvidenceFolder = path;
				// Disabling the form stops a second OK click from starting another mount.
				Enabled = false;
				// A folder wins the check. For example, an existing file path such as disk.img
				// mounts as File.
				MountSourceType type = Directory.Exists(path) ? MountSourceType.Folder : MountSourceType.File;
				new MountPointThread(new List<string>(new string[] { path }), (int)type, null, this,
					ConnectionManager.LocalConnection, synClosed).Start();
			}
			catch (Exception ex)
			{
				// The exception is traced and passed to ExplorerManager's handler, and the dialog
				// stays open.
				ExplorerManager.OnProcessException(ex);
			}
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			// The flag is raised before the base closing logic runs.
			lock (synClosed)
			{
				synClosed.Value = true;
			}
			base.OnFormClosing(e);
		}

		/// <summary>
		/// Shows the dialog anew, so that what changed since it opened is seen.
		/// </summary>
		public virtual void ManualRefresh()
		{
			// Refresh invalidates the form and its children and repaints them at once. The method
			// is virtual, so a subclass can add more.
			Refresh();
		}
	}
}
