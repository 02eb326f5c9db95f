using System.Windows.Forms;

namespace CommanderControlLib.Controls
{
	/// <summary>
	/// A NumericUpDown on a tool strip.
	/// </summary>
	public class ToolStripNumericUpDown : ToolStripControlHost
	{
		public ToolStripNumericUpDown()
			: base(new NumericUpDown())
		{
			Control.MinimumSize = new System.Drawing.Size(80, 0);
		}

		public NumericUpDown NumericUpDownControl
		{
			get { return (NumericUpDown)Control; }
		}
	}
}
