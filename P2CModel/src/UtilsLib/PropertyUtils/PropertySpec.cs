using System;

namespace UtilsLib.PropertyUtils
{
	/// <summary>
	/// One property shown in a property grid: its name, type, category, description and value.
	/// A property made from a stream keeps the stream's name apart from the name it shows.
	/// </summary>
	public class PropertySpec
	{
		private string name;
		private Type type;
		private string category;
		private string description;
		private object value;
		private Attribute[] attributes;
		private string streamName;

		public PropertySpec(string name, Type type, string category, string description, object value)
		{
			this.name = name;
			this.type = type;
			this.category = category;
			this.description = description;
			this.value = value;
		}

		public string Name
		{
			get { return name; }
		}

		public Type Type
		{
			get { return type; }
		}

		public string Category
		{
			get { return category; }
		}

		public string Description
		{
			get { return description; }
		}

		public object Value
		{
			get { return value; }
		}

		public Attribute[] Attributes
		{
			get { return attributes; }
			set { attributes = value; }
		}

		public string StreamName
		{
			get { return streamName; }
			set { streamName = value; }
		}
	}
}
