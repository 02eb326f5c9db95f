using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Common;

namespace CommanderControlLib.Forms
{
	/// <summary>
	/// Shows a message while its work runs on a thread of its own, started once the form is
	/// shown; the work closes the form with SafeClose.
	/// </summary>
	public class WaitingForm : Form
	{
		private Label labelMessage = new Label();
		private ThreadStart work;

		public WaitingForm(ThreadStart work)
		{
			this.work = work;
			this.labelMessage.Dock = DockStyle.Fill;
			this.labelMessage.TextAlign = ContentAlignment.MiddleCenter;
			this.Controls.Add(this.labelMessage);
			this.ClientSize = new Size(320, 80);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.ControlBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = ResourceManager.GetHeaderExt("WaitingForm.Title");
		}

		public string Message
		{
			get { return labelMessage.Text; }
			set { labelMessage.Text = value; }
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			Thread thread = new Thread(work);
			thread.IsBackground = true;
			thread.Start();
		}

		/// <summary>
		/// Closes the form from any thread.
		/// </summary>
		public void SafeClose()
		{
			BeginInvoke(new MethodInvoker(Close));
		}
	}
}
