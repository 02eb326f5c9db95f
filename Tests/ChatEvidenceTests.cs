/*
 * Drives the chat evidence dialog the way a user would and checks what it lists, reports and
 * mounts into the shared model's active case. Private controls are reached by field name through
 * reflection, and Pump runs the message loop until the form reaches the state a step waits for.
 * Boxes runs an action under a timer that answers the dialog's message boxes and file dialogs,
 * since these are modal and would otherwise block the test thread. Each test gets its own
 * temporary folder with a case under it.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Common;
using CommanderControlLib.Forms;
using Microsoft.Win32;
using P2CModel.Model;
using P2CModel.NodesLogic;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The chat evidence dialog driven in code as a user drives it.
	/// </summary>
	[Collection("Model")]
	public class ChatEvidenceTests : IDisposable
	{
		/// <summary>
		/// These are per-user registry keys that the registry search reads. The registry test
		/// changes them and clears its values in a finally block.
		/// </summary>
		const string ShellFolders = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders";
		const string Run = @"Software\Microsoft\Windows\CurrentVersion\Run";

		private string dir = Path.Combine(Path.GetTempPath(), "chat" + Guid.NewGuid().ToString("N"));
		private ChatNewEvidenceForm form;

		public ChatEvidenceTests()
		{
			// Each test starts with a new case open, which is where the dialog mounts what it
			// finds.
			Model.MainModel.OpenCase(Path.Combine(dir, "case"));
		}

		public void Dispose()
		{
			// A test may end with the dialog still open, so it is closed and disposed before the
			// case and the folder go.
			if (form != null)
			{
				form.Close();
				form.Dispose();
			}
			Model.MainModel.OpenCase(Path.Combine(dir, "case")).Dispose();
			Directory.Delete(dir, true);
		}

		#region Helpers

		/// <summary>
		/// Collects trace output. Each append locks the builder, so writes from more than one
		/// thread cannot interleave.
		/// </summary>
		class Log : TraceListener
		{
			public StringBuilder Text = new StringBuilder();
			public override void Write(string message) { lock (Text) Text.Append(message); }
			public override void WriteLine(string message) { lock (Text) Text.AppendLine(message); }
		}

		/// <summary>
		/// Reads a private instance field by name. A wrong name makes GetField return null, and the
		/// call then throws.
		/// </summary>
		internal static T F<T>(object o, string name)
		{
			return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
		}

		/// <summary>
		/// Gives up after 30 seconds without failing, leaving the assertions that follow to catch a
		/// stuck state. The last DoEvents handles messages posted after done turned true.
		/// </summary>
		internal static void Pump(Func<bool> done)
		{
			DateTime end = DateTime.Now.AddSeconds(30);
			while (!done() && DateTime.Now < end)
			{
				Application.DoEvents();
				Thread.Sleep(20);
			}
			Application.DoEvents();
		}

		/// <summary>
		/// A file starting with the given signature.
		/// </summary>
		string Db(string path, string head)
		{
			path = Path.Combine(dir, path);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			// Writes 64 bytes with the head at the start and zeros after it. The returned path is
			// the file's folder, which is what the dialog lists as a source.
			byte[] bytes = new byte[64];
			Encoding.ASCII.GetBytes(head).CopyTo(bytes, 0);
			File.WriteAllBytes(path, bytes);
			return Path.GetDirectoryName(path);
		}

		internal static T Find<T>(Control c, Predicate<T> match) where T : Control
		{
			// Searches depth-first, the control itself and then each child in order, and gives the
			// first match or null.
			T t = c as T;
			if (t != null && match(t))
			{
				return t;
			}
			foreach (Control child in c.Controls)
			{
				t = Find<T>(child, match);
				if (t != null)
				{
					return t;
				}
			}
			return null;
		}

		/// <summary>
		/// Runs act, closing each message box it shows and answering each file dialog with the
		/// next of files (once the dialog has had a tick to list its folder); gives
		/// "caption: text" of each message box.
		/// </summary>
		static List<string> Boxes(Action act, params string[] files)
		{
			List<string> boxes = new List<string>();
			Queue<string> answers = new Queue<string>(files);
			List<Form> seen = new List<Form>();
			DateTime end = DateTime.Now.AddSeconds(30);
			// A Windows Forms timer ticks on the UI thread even while act runs a modal dialog
			// loop, so it can close the boxes act is waiting on.
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 300;
			timer.Tick += delegate
			{
				if (DateTime.Now > end)
				{
					// A dialog left unanswered fails the test rather than hanging it.
					answers.Clear();
					foreach (Form f in new List<Form>(Application.OpenForms.Cast<Form>()))
					{
						if (f.Modal)
						{
							f.Close();
						}
					}
				}
				// The open forms are copied first because closing a form changes
				// Application.OpenForms during the loop.
				List<Form> open = new List<Form>();
				foreach (Form f in Application.OpenForms)
				{
					open.Add(f);
				}
				foreach (Form f in open)
				{
					// Message boxes are matched by type name, and their text is read from the
					// private msgbox_text field.
					if (f.GetType().Name == "MessageBoxForm")
					{
						boxes.Add(f.Text + ": " + F<string>(f, "msgbox_text"));
						f.Close();
					}
					else if (f.GetType().Name == "DialogForm" && answers.Count > 0 && seen.Contains(f))
					{
						// The editable plain ComboBox takes the path and Open confirms it; each
						// dialog uses up one answer.
						Find<ComboBox>(f, delegate(ComboBox c) { return c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown; }).Text = answers.Dequeue();
						Find<Button>(f, delegate(Button b) { return b.Text == "Open"; }).PerformClick();
					}
					seen.Add(f);
				}
			};
			timer.Start();
			act();
			timer.Stop();
			return boxes;
		}

		void Open()
		{
			form = new ChatNewEvidenceForm();
			form.Show();
			// The form is ready once the plugin list is filled and the form is enabled again.
			Pump(delegate { return F<ListView>(form, "listViewPlugins").Items.Count > 0 && form.Enabled; });
		}

		/// <summary>
		/// Clicks a button of the tab that holds it.
		/// </summary>
		void Click(string tab, string button)
		{
			// The tab is selected first so that the button's own tab is the one shown when it is
			// clicked.
			F<TabControl>(form, "tabControl1").SelectedTab = F<TabPage>(form, tab);
			F<Button>(form, button).PerformClick();
		}

		void Search(string tab, string button)
		{
			Click(tab, button);
			// buttonOK turning enabled is the sign that the search has finished.
			Pump(delegate { return F<Button>(form, "buttonOK").Enabled; });
		}

		List<string> Rows(string grid)
		{
			List<string> rows = new List<string>();
			foreach (DataGridViewRow r in F<DataGridView>(form, grid).Rows)
			{
				// Rows with no path in the second cell are left out, and each kept row reads
				// type|path.
				if (r.Cells[1].Value != null)
				{
					rows.Add(r.Cells[0].Value + "|" + r.Cells[1].Value);
				}
			}
			return rows;
		}

		/// <summary>
		/// Searches a folder holding a Skype and a Miranda base and a plain file.
		/// </summary>
		string SearchFolder()
		{
			// Two bases and a plain text file, so the search should list two rows and pass over
			// the text file.
			Db("ev/skype/bob/main.db", "SQLite format 3\0");
			Db("ev/miranda/profile.dat", "Miranda ICQ DB");
			Db("ev/docs/a.txt", "text");
			Open();
			F<TextBox>(form, "textBoxDest").Text = Path.Combine(dir, "ev");
			Search("tabPagePath", "buttonSearch");
			return Path.Combine(dir, "ev");
		}

		#endregion

		[Fact]
		public void TypesAreTheMessengersOfTheAgentsPlugins()
		{
			Open();
			List<string> types = new List<string>();
			foreach (ListViewItem item in F<ListView>(form, "listViewPlugins").Items)
			{
				types.Add(item.Text);
			}
			// The types come in alphabetical order, the first one is selected, and its info is
			// shown.
			Assert.Equal(new string[] { "Hello", "ICQ 1999-2003a", "ICQ 2003b", "ICQ 6", "ICQ 7", "Miranda IM",
				"MSN Messenger", "Skype", "Trillian", "Yahoo Messenger" }, types.ToArray());
			Assert.True(F<ListView>(form, "listViewPlugins").Items[0].Selected);
			Assert.Equal("Hello chat history (*.xml)", F<TextBox>(form, "textBoxInfo").Text);
			Assert.Equal("Add chat evidence - Security", form.Text);
		}

		[Fact]
		public void FolderSearchListsEachBaseWithItsType()
		{
			string ev = SearchFolder();
			// The paths are the folders that hold the bases, joined with / separators, and the
			// searched folder becomes the last evidence folder.
			Assert.Equal(new string[] { "Miranda IM|" + ev + "/miranda", "Skype|" + ev + "/skype/bob" }, Rows("dataGridView").ToArray());
			Assert.Equal("2 base(s) found.", F<Label>(form, "labelStatusPath").Text);
			Assert.Equal(ev, Config.LastEvidenceFolder);

			// The example's chat/logs holds a Hello, a Miranda and a Trillian base.
			F<TextBox>(form, "textBoxDest").Text = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(ChatEvidenceTests).Assembly.Location), "../../../../Commander/Example/evidence/chat/logs"));
			// The example evidence folder is found four levels above the test assembly.
			Search("tabPagePath", "buttonSearch");
			Assert.Equal("3 base(s) found.", F<Label>(form, "labelStatusPath").Text);
		}

		[Fact]
		public void FolderBelowProfilesIsOfferedAsItsPluginsSource()
		{
			// A Yahoo archive is not a source by itself; its folder is, being below "Profiles".
			string bob = Db("ev/Profiles/bob/20200101-bob.dat", "");
			Open();
			F<TextBox>(form, "textBoxDest").Text = Path.Combine(dir, "ev");
			Search("tabPagePath", "buttonSearch");
			// The row names the folder bob, not the archive file.
			Assert.Equal(new string[] { "Yahoo Messenger|" + bob }, Rows("dataGridView").ToArray());
		}

		[Fact]
		public void EmptyOrMissingPathIsRefused()
		{
			Open();
			// A blank path counts as empty and a missing one gives an error; neither of them fills
			// the grid.
			F<TextBox>(form, "textBoxDest").Text = " ";
			List<string> boxes = Boxes(delegate { Click("tabPagePath", "buttonSearch"); });
			F<TextBox>(form, "textBoxDest").Text = Path.Combine(dir, "missing");
			boxes.AddRange(Boxes(delegate { Click("tabPagePath", "buttonSearch"); }));
			Assert.Equal(new string[] { "Warning: The path is empty.", "Error: The path does not exist." }, boxes.ToArray());
			Assert.Empty(Rows("dataGridView"));
		}

		[Fact]
		public void RegistrySearchListsTheBasesAtThePathsTheRegistryNames()
		{
			string ann = Db("appdata/Skype/ann/main.db", "SQLite format 3\0");
			string mir = Db("mirandaapp/ann.dat", "Miranda ICQ DB");
			List<Exception> errors = new List<Exception>();
			ProcessExceptionDelegate onError = delegate(Exception ex) { errors.Add(ex); };
			ExplorerManager.ProcessException += onError;
			try
			{
				// With the Shell Folders key gone, the application data folder cannot be read.
				// This is reported through ProcessException and leaves zero bases.
				Registry.CurrentUser.DeleteSubKeyTree(ShellFolders, false);
				Open();
				Search("tabPageRegistry", "buttonStartReg");
				Assert.Equal("Insufficient rights to open registry key with application data", errors[0].Message);
				Assert.Equal("0 base(s) found.", F<Label>(form, "labelStatusReg").Text);

				using (RegistryKey k = Registry.CurrentUser.CreateSubKey(ShellFolders))
				{
					k.SetValue("AppData", Path.Combine(dir, "appdata"));
					k.SetValue("Local AppData", Path.Combine(dir, "local"));
				}
				using (RegistryKey k = Registry.CurrentUser.CreateSubKey(Run))
				{
					// A Run entry pointing into mirandaapp is how the search finds the Miranda
					// base there; the path is kept in quotes as the entry stores it.
					k.SetValue("Miranda IM", "\"" + mir + "/miranda32.exe\"");
				}
				Search("tabPageRegistry", "buttonStartReg");
				Assert.Equal(new string[] { "Skype|" + ann, "Miranda IM|" + mir }, Rows("dataGridViewReg").ToArray());
				Assert.Equal("2 base(s) found.", F<Label>(form, "labelStatusReg").Text);
				// The second search added no new error.
				Assert.Single(errors);

				// A folder search afterwards leaves the registry's bases to be mounted.
				F<TextBox>(form, "textBoxDest").Text = Path.Combine(dir, "appdata");
				// The path search fills the other grid; mounting from the registry tab shows that
				// only the registry grid's bases are taken.
				Search("tabPagePath", "buttonSearch");
				MountFound(new Log(), "tabPageRegistry", "dataGridViewReg");
				Assert.Equal(new string[] { "ann", "mirandaapp" }, Model.MainModel.ActiveCase.CaseNode.Nodes.Select(n => n.Name).OrderBy(n => n).ToArray());
			}
			finally
			{
				ExplorerManager.ProcessException -= onError;
				Registry.CurrentUser.DeleteSubKeyTree(ShellFolders, false);
				using (RegistryKey k = Registry.CurrentUser.CreateSubKey(Run))
				{
					k.DeleteValue("Miranda IM", false);
				}
			}
		}

		void MountFound(Log log, string tab = "tabPagePath", string grid = "dataGridView")
		{
			// The tab and the focus let the grid's selection count, and DoEvents lets the tab
			// switch take effect before SelectAll.
			F<TabControl>(form, "tabControl1").SelectedTab = F<TabPage>(form, tab);
			F<TabControl>(form, "tabControl1").Focus();
			Application.DoEvents();
			F<DataGridView>(form, grid).SelectAll();
			Trace.Listeners.Add(log);
			try
			{
				F<Button>(form, "buttonOK").PerformClick();
				// The form is disabled while it mounts, so it being enabled again means the mount
				// has ended.
				Pump(delegate { return form.Enabled; });
			}
			finally
			{
				Trace.Listeners.Remove(log);
			}
		}

		[Fact]
		public void OkMountsTheFoundBasesLogsEachAndCloses()
		{
			string ev = SearchFolder();
			Log log = new Log();
			MountFound(log);
			// Each base is mounted under its folder name and gets its own log entry.
			Assert.Equal(DialogResult.OK, form.DialogResult);
			List<string> names = new List<string>();
			foreach (INode n in Model.MainModel.ActiveCase.CaseNode.Nodes)
			{
				names.Add(n.Name);
			}
			names.Sort();
			Assert.Equal(new string[] { "bob", "miranda" }, names.ToArray());
			string text = log.Text.ToString();
			Assert.Contains("Added evidence bob\r\n    Source: " + ev + "/skype/bob\r\n    Mounted as: Skype\r\n    Mounted storages: chat/skype", text);
			Assert.Contains("Added evidence miranda", text);
		}

		[Fact]
		public void DialogStaysOpenWhenASourceIsNotMounted()
		{
			string ev = SearchFolder();
			// Overwriting the Miranda file after the search makes its mount fail while Skype still
			// mounts.
			File.WriteAllText(Path.Combine(ev, "miranda/profile.dat"), "no longer a base");
			Log log = new Log();
			List<string> boxes = Boxes(delegate { MountFound(log); });
			Assert.Equal(new string[] { "Warning: Some sources were not mounted; the log names them." }, boxes.ToArray());
			Assert.Contains("These sources were not mounted:\n\t" + ev + "/miranda", log.Text.ToString());
			// The dialog stays open with no result, and only the one base was mounted.
			Assert.Equal(DialogResult.None, form.DialogResult);
			Assert.Single(Model.MainModel.ActiveCase.CaseNode.Nodes);
		}

		[Fact]
		public void ChosenTypeMountsTheSourcesItsPluginAccepts()
		{
			string m = Db("m/me.dat", "Miranda ICQ DB");
			Db("m/other.dat", "not a base");
			Open();
			foreach (ListViewItem item in F<ListView>(form, "listViewPlugins").Items)
			{
				item.Selected = item.Text == "Miranda IM";
			}
			Log log = new Log();
			Trace.Listeners.Add(log);
			try
			{
				// With no search done, OK opens a file dialog, answered here with a file that is
				// not a base; it is refused and nothing is mounted.
				List<string> boxes = Boxes(delegate { F<Button>(form, "buttonOK").PerformClick(); }, m + "/other.dat");
				Assert.Equal(new string[] { "Warning: " + m + "/other.dat is not a source of type Miranda IM." }, boxes.ToArray());
				Assert.Empty(Model.MainModel.ActiveCase.CaseNode.Nodes);
				Boxes(delegate { F<Button>(form, "buttonOK").PerformClick(); }, m + "/me.dat");
				// The accepted file is mounted and the dialog closes with OK. That may happen
				// after Boxes returns, so the test waits for it.
				Pump(delegate { return form.DialogResult == DialogResult.OK; });
			}
			finally
			{
				Trace.Listeners.Remove(log);
			}
			Assert.Equal(DialogResult.OK, form.DialogResult);
			Assert.Equal("me.dat", Model.MainModel.ActiveCase.CaseNode.Nodes[0].Name);
			Assert.Contains("Added evidence me.dat\r\n    Source: " + m + "/me.dat\r\n    Mounted as: Miranda IM", log.Text.ToString());
		}
	}
}
