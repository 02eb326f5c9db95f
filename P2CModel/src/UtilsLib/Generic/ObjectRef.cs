namespace UtilsLib.Generic
{
	/// <summary>
	/// A value held by reference, so that threads and callbacks can share it and lock on it.
	/// </summary>
	public class ObjectRef<T>
	{
		private T value;

		public ObjectRef(T value)
		{
			this.value = value;
		}

		public T Value
		{
			get { return value; }
			set { this.value = value; }
		}

		public static explicit operator T(ObjectRef<T> objRef)
		{
			return objRef.value;
		}

		/// <summary>
		/// Not the flag held: !res for an ObjectRef&lt;bool&gt;.
		/// </summary>
		public static bool operator !(ObjectRef<T> objRef)
		{
			return !(bool)(object)objRef.value;
		}
	}
}
