// Stands in for the third-party GlacialTreeList control and holds only what the program calls.

namespace GlacialComponents.Controls.GlacialTreeList
{
	/// <summary>
	/// How a column is shaded. The program sets None only, so the stand-in shades no column.
	/// </summary>
	public enum GTLShadedColumnModes
	{
		None
	}
}
