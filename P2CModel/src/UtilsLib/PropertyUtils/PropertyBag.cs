/*
 * Lets a PropertyGrid show a list of PropertySpecs as the read-only properties of one object.
 * GetProperties wraps each spec in a descriptor that reads its values, and the other descriptor
 * members fall back to the default type information.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace UtilsLib.PropertyUtils
{
	/// <summary>
	/// A set of PropertySpecs that a PropertyGrid shows as the properties of one object.
	/// </summary>
	public class PropertyBag : ICustomTypeDescriptor
	{
		private List<PropertySpec> properties = new List<PropertySpec>();

		public List<PropertySpec> Properties
		{
			get { return properties; }
		}

		#region ICustomTypeDescriptor Members

		/// <summary>
		/// The attributes filter is not applied: every spec becomes one descriptor, in list order.
		/// </summary>
		public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
		{
			List<PropertyDescriptor> descriptors = new List<PropertyDescriptor>();
			foreach (PropertySpec spec in properties)
			{
				descriptors.Add(new PropertySpecDescriptor(spec));
			}
			return new PropertyDescriptorCollection(descriptors.ToArray());
		}

		public PropertyDescriptorCollection GetProperties()
		{
			return GetProperties(new Attribute[0]);
		}

		public AttributeCollection GetAttributes()
		{
			// Passing true asks TypeDescriptor not to call back into this ICustomTypeDescriptor,
			// which would otherwise lead it back into these methods.
			return TypeDescriptor.GetAttributes(this, true);
		}

		public string GetClassName()
		{
			return TypeDescriptor.GetClassName(this, true);
		}

		public string GetComponentName()
		{
			return TypeDescriptor.GetComponentName(this, true);
		}

		public TypeConverter GetConverter()
		{
			return TypeDescriptor.GetConverter(this, true);
		}

		public EventDescriptor GetDefaultEvent()
		{
			return TypeDescriptor.GetDefaultEvent(this, true);
		}

		public PropertyDescriptor GetDefaultProperty()
		{
			return null;
		}

		public object GetEditor(Type editorBaseType)
		{
			return TypeDescriptor.GetEditor(this, editorBaseType, true);
		}

		public EventDescriptorCollection GetEvents(Attribute[] attributes)
		{
			return TypeDescriptor.GetEvents(this, attributes, true);
		}

		public EventDescriptorCollection GetEvents()
		{
			return TypeDescriptor.GetEvents(this, true);
		}

		/// <summary>
		/// The descriptors ignore the component they are given, so any owner works, and this bag is
		/// handed back.
		/// </summary>
		public object GetPropertyOwner(PropertyDescriptor pd)
		{
			return this;
		}

		#endregion

		private class PropertySpecDescriptor : PropertyDescriptor
		{
			private PropertySpec spec;

			/// <summary>
			/// The descriptor's Name is the stream name when one is set, else the shown name, while
			/// DisplayName always gives the shown name; two specs can therefore show the same text
			/// and still keep distinct names.
			/// </summary>
			public PropertySpecDescriptor(PropertySpec spec)
				: base(spec.StreamName == null ? spec.Name : spec.StreamName, spec.Attributes)
			{
				this.spec = spec;
			}

			public override string DisplayName
			{
				get { return spec.Name; }
			}

			public override string Category
			{
				get { return spec.Category; }
			}

			public override string Description
			{
				get { return spec.Description; }
			}

			public override Type ComponentType
			{
				get { return typeof(PropertyBag); }
			}

			/// <summary>
			/// SetValue, ResetValue and CanResetValue agree with this: the grid can show the values
			/// but never change them.
			/// </summary>
			public override bool IsReadOnly
			{
				get { return true; }
			}

			public override Type PropertyType
			{
				get { return spec.Type; }
			}

			public override bool CanResetValue(object component)
			{
				return false;
			}

			/// <summary>
			/// Returns the value the spec holds, whatever component is passed.
			/// </summary>
			public override object GetValue(object component)
			{
				return spec.Value;
			}

			public override void ResetValue(object component)
			{
			}

			public override void SetValue(object component, object value)
			{
			}

			public override bool ShouldSerializeValue(object component)
			{
				return false;
			}
		}
	}
}
