using System.IO;
using System.Text;

namespace UtilsLib.Utills
{
	/// <summary>
	/// Wide strings in native buffers: an Int32 char count, then the UTF-16LE chars.
	/// </summary>
	public static class ParseHelper
	{
		public static object ReadWString(BinaryReader reader)
		{
			int count = reader.ReadInt32();
			byte[] chars = reader.ReadBytes(count * 2);
			if (chars.Length != count * 2)
				throw new EndOfStreamException();
			return Encoding.Unicode.GetString(chars);
		}

		public static void WriteWString(BinaryWriter writer, string str)
		{
			if (str == null)
				str = string.Empty;
			writer.Write(str.Length);
			writer.Write(Encoding.Unicode.GetBytes(str));
		}
	}
}
