using System.IO;
using System.Xml.Serialization;

namespace UtilsLib.Utills
{
	/// <summary>
	/// An object as XML text, with the XML declaration first, and back.
	/// </summary>
	public static class Serializer<T>
	{
		private static XmlSerializer serializer = new XmlSerializer(typeof(T));

		public static string Serialize(T obj)
		{
			using (StringWriter writer = new StringWriter())
			{
				serializer.Serialize(writer, obj);
				return writer.ToString();
			}
		}

		public static T Deserialize(string xml)
		{
			using (StringReader reader = new StringReader(xml))
			{
				return (T)serializer.Deserialize(reader);
			}
		}
	}
}
