namespace P2CModel.NativeWrappers
{
	/// <summary>
	/// A typed value stream of a storage: string, int, long, uint, bool, double, DateTimeCaster or
	/// MemoryStream.
	/// </summary>
	public class StreamValue : IStreamValue
	{
		private string name;
		private object value;

		internal StreamValue(string name, object value)
		{
			this.name = name;
			this.value = value;
		}

		public string Name
		{
			get { return name; }
		}

		public object Value
		{
			get { return value; }
		}
	}
}
