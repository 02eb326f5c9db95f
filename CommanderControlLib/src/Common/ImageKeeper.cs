using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Common
{
	/// <summary>
	/// The program's images by name. The art is missing: an image asked for that SmallIconsList
	/// does not hold (the window adds the evidence's own) is a blank placeholder, made on first
	/// use and kept there under its name.
	/// </summary>
	public static class ImageKeeper
	{
		private static ImageList smallIconsList = new ImageList();
		private static Dictionary<string, Icon> icons = new Dictionary<string, Icon>();

		static ImageKeeper()
		{
			smallIconsList.ColorDepth = ColorDepth.Depth32Bit;
			smallIconsList.ImageSize = new Size(16, 16);
		}

		public static ImageList SmallIconsList
		{
			get { return smallIconsList; }
		}

		public static int GetIconIndex(string name)
		{
			lock (smallIconsList)
			{
				if (!smallIconsList.Images.ContainsKey(name))
				{
					smallIconsList.Images.Add(name, new Bitmap(16, 16));
				}
				return smallIconsList.Images.IndexOfKey(name);
			}
		}

		public static Image GetImage(string name)
		{
			int index = GetIconIndex(name);
			lock (smallIconsList)
			{
				return smallIconsList.Images[index];
			}
		}

		public static Icon GetIcon(string name)
		{
			lock (icons)
			{
				Icon icon;
				if (!icons.TryGetValue(name, out icon))
				{
					using (Bitmap bitmap = (Bitmap)GetImage(name))
					{
						icon = Icon.FromHandle(bitmap.GetHicon());
					}
					icons.Add(name, icon);
				}
				return icon;
			}
		}
	}
}
