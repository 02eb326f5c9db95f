// Stands in for the third-party GlacialTreeList control and holds only what the program calls.

using System;
using System.Collections;
using System.Collections.Generic;

namespace GlacialComponents.Controls.GlacialTreeList
{
	/// <summary>
	/// The text of a node in one column.
	/// </summary>
	public class GTLSubItem
	{
		private string text = "";
		internal GTLTreeNode owner;

		public GTLSubItem()
		{
		}

		public GTLSubItem(string text)
		{
			this.text = text == null ? "" : text;
		}

		public string Text
		{
			get { return text; }
			set
			{
				text = value == null ? "" : value;
				if (owner != null)
				{
					owner.OnChanged(false);
				}
			}
		}
	}

	/// <summary>
	/// The texts of a node, one per column: item 0 is the node's Text (the tree column), item 1
	/// the second column and so on. Reading or writing past the end grows the list.
	/// </summary>
	public class GTLSubItemCollection : IEnumerable<GTLSubItem>
	{
		private List<GTLSubItem> list = new List<GTLSubItem>();
		private GTLTreeNode owner;

		internal GTLSubItemCollection(GTLTreeNode owner)
		{
			this.owner = owner;
		}

		public int Count
		{
			get { return list.Count; }
		}

		public GTLSubItem this[int index]
		{
			get
			{
				Grow(index + 1);
				return list[index];
			}
		}

		public int Add(string text)
		{
			return Add(new GTLSubItem(text));
		}

		public int Add(GTLSubItem item)
		{
			item.owner = owner;
			list.Add(item);
			owner.OnChanged(false);
			return list.Count - 1;
		}

		public void AddRange(string[] texts)
		{
			foreach (string text in texts)
			{
				GTLSubItem item = new GTLSubItem(text);
				item.owner = owner;
				list.Add(item);
			}
			owner.OnChanged(false);
		}

		/// <summary>
		/// Gets the text shown in a column; empty when the node has no text there
		/// </summary>
		internal string GetText(int column)
		{
			if (column < list.Count)
			{
				return list[column].Text;
			}
			return "";
		}

		private void Grow(int count)
		{
			while (list.Count < count)
			{
				GTLSubItem item = new GTLSubItem();
				item.owner = owner;
				list.Add(item);
			}
		}

		public IEnumerator<GTLSubItem> GetEnumerator()
		{
			return list.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return list.GetEnumerator();
		}
	}
}
