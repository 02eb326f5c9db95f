using System;
using System.Threading;
using System.Windows.Forms;

namespace CommanderControlLib.Forms
{
	/// <summary>
	/// Runs a work on a thread of its own while it shows the work's progress. The work reports
	/// through SafeProgress and ends by calling SafeClose. Cancel aborts the work, but never
	/// while the work holds ThreadAbortingSync.
	/// </summary>
	public class ProgressForm : Form
	{
		private ThreadStart work;
		private Thread thread;
		private object threadAbortingSync = new object();
		private ProgressBar progressBar = new ProgressBar();
		private Label labelStatus = new Label();
		private Button buttonCancel = new Button();

		public ProgressForm(ThreadStart work)
		{
			this.work = work;
			InitializeComponent();
		}

		/// <summary>
		/// The work holds this lock around what must not be cut off.
		/// </summary>
		public object ThreadAbortingSync
		{
			get { return threadAbortingSync; }
		}

		public void SafeProgress(int percent, string text)
		{
			BeginInvoke(new MethodInvoker(delegate
			{
				progressBar.Value = Math.Max(0, Math.Min(100, percent));
				labelStatus.Text = text;
			}));
		}

		public void SafeClose()
		{
			BeginInvoke(new MethodInvoker(Close));
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			thread = new Thread(work);
			thread.IsBackground = true;
			thread.Start();
		}

		private void buttonCancel_Click(object sender, EventArgs e)
		{
			try
			{
				lock (threadAbortingSync)
				{
					if (thread != null && thread.IsAlive)
					{
						thread.Abort();
					}
				}
			}
			catch (Exception ex) { Common.ExplorerManager.OnProcessException(ex); }
		}

		private void InitializeComponent()
		{
			labelStatus.SetBounds(12, 12, 360, 20);
			progressBar.SetBounds(12, 36, 360, 20);
			buttonCancel.SetBounds(297, 66, 75, 23);
			buttonCancel.Text = Common.ResourceManager.GetHeader("Cancel");
			buttonCancel.Click += new EventHandler(buttonCancel_Click);
			Controls.AddRange(new Control[] { labelStatus, progressBar, buttonCancel });
			ClientSize = new System.Drawing.Size(384, 101);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			ControlBox = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = Common.ResourceManager.GetHeaderExt("ProgressForm.Title");
		}
	}
}
