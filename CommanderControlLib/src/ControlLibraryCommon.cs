using System.Drawing;
using System.Windows.Forms;
using Common;

namespace CommanderControlLib
{
	public delegate void ColorOptionsChangedDelegate();
	public delegate void FontSizeOptionsChangedDelegate();

	/// <summary>
	/// Helpers the controls share: the colour and font size options and their text.
	/// </summary>
	public static class ControlLibraryCommon
	{
		public static void SetCommonColorOptions(Control control)
		{
			control.BackColor = Config.BackColor;
		}

		public static void SetCommonFontSizeOptions(Control control)
		{
			control.Font = new Font(control.Font.FontFamily, Config.FontSize, control.Font.Style);
		}

		/// <summary>
		/// Gives each control the header keyed by prefix and its name, e.g. "NewEvidenceForm."
		/// and labelPath read "NewEvidenceForm.labelPath".
		/// </summary>
		public static void GetHeaderFromResources(string prefix, params Control[] controls)
		{
			foreach (Control control in controls)
			{
				control.Text = ResourceManager.GetHeader(prefix + control.Name);
			}
		}
	}
}
