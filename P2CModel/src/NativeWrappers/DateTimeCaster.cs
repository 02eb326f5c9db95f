/*
 * Wraps a DateTime so that stream values can be sorted and shown. Comparison and text both defer
 * to the wrapped value.
 */
using System;

namespace P2CModel.NativeWrappers
{
	/// <summary>
	/// A date value of a storage stream.
	/// </summary>
	public class DateTimeCaster : IComparable
	{
		private DateTime value;

		internal DateTimeCaster(DateTime value)
		{
			this.value = value;
		}

		public DateTime Value
		{
			get { return value; }
		}

		public static explicit operator DateTime(DateTimeCaster caster)
		{
			return caster.value;
		}

		public int CompareTo(object obj)
		{
			// The cast means that passing an object of another type throws InvalidCastException,
			// and passing null throws NullReferenceException.
			return value.CompareTo(((DateTimeCaster)obj).value);
		}

		public override string ToString()
		{
			return value.ToString();
		}
	}
}
