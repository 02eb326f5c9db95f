// Stands in for the third-party GlacialTreeList control and holds only what the program calls.

using System;
using System.Collections;
using System.Collections.Generic;

namespace GlacialComponents.Controls.GlacialTreeList
{
	/// <summary>
	/// A column of the tree list: a header text, an optional header image and a width.
	/// </summary>
	public class GTLColumn
	{
		private string name = "";
		private string text = "";
		private int width = 100;
		private int imageIndex = -1;
		internal GlacialTreeList owner;

		public GTLColumn()
		{
		}

		public GTLColumn(string text, int width)
		{
			this.text = text;
			this.width = width;
		}

		/// <summary>
		/// Gets or sets the name of the column
		/// </summary>
		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		/// <summary>
		/// Gets or sets the header text
		/// </summary>
		public string Text
		{
			get { return text; }
			set
			{
				text = value;
				Changed();
			}
		}

		/// <summary>
		/// Gets or sets the width in pixels
		/// </summary>
		public int Width
		{
			get { return width; }
			set
			{
				width = Math.Max(0, value);
				Changed();
			}
		}

		/// <summary>
		/// Gets or sets the index of the header image in the list's ImageList; -1 for none
		/// </summary>
		public int ImageIndex
		{
			get { return imageIndex; }
			set
			{
				imageIndex = value;
				Changed();
			}
		}

		private void Changed()
		{
			if (owner != null)
			{
				owner.OnContentChanged(false);
			}
		}
	}

	/// <summary>
	/// The columns of a tree list, left to right.
	/// </summary>
	public class GTLColumnCollection : IEnumerable<GTLColumn>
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

		public int Add(GTLColumn column)
		{
			column.owner = owner;
			list.Add(column);
			owner.OnContentChanged(false);
			return list.Count - 1;
		}

		public GTLColumn Add(string text, int width)
		{
			GTLColumn column = new GTLColumn(text, width);
			Add(column);
			return column;
		}

		public void AddRange(GTLColumn[] columns)
		{
			foreach (GTLColumn column in columns)
			{
				column.owner = owner;
				list.Add(column);
			}
			owner.OnContentChanged(false);
		}

		public void Clear()
		{
			foreach (GTLColumn column in list)
			{
				column.owner = null;
			}
			list.Clear();
			owner.OnContentChanged(false);
		}

		public IEnumerator<GTLColumn> GetEnumerator()
		{
			return list.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return list.GetEnumerator();
		}
	}
}
