// Stands in for the third-party GlacialTreeList control and holds only what the program calls.

using System.Collections.Generic;

namespace GlacialComponents.Controls.GlacialTreeList
{
	/// <summary>
	/// A column of the tree list: a name, a width and a header image. The program hides the
	/// header, so the stand-in paints none and the image is only kept.
	/// </summary>
	public class GTLColumn
	{
		private string name = "";
		private int width = 100;
		private int imageIndex = -1;

		/// <summary>
		/// Gets or sets the name of the column
		/// </summary>
		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		/// <summary>
		/// Gets or sets the width in pixels
		/// </summary>
		public int Width
		{
			get { return width; }
			set { width = value; }
		}

		/// <summary>
		/// Gets or sets the index of the header image in the list's ImageList; -1 for none
		/// </summary>
		public int ImageIndex
		{
			get { return imageIndex; }
			set { imageIndex = value; }
		}
	}

	/// <summary>
	/// The columns of a tree list, left to right.
	/// </summary>
	public class GTLColumnCollection
	{
		private List<GTLColumn> list = new List<GTLColumn>();
		private GlacialTreeList owner;

		internal GTLColumnCollection(GlacialTreeList owner)
		{
			this.owner = owner;
		}

		public int Count
		{
			get { return list.Count; }
		}

		public GTLColumn this[int index]
		{
			get { return list[index]; }
		}

		public void AddRange(GTLColumn[] columns)
		{
			list.AddRange(columns);
			owner.OnContentChanged(false);
		}
	}
}
