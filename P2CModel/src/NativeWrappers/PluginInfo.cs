/*
 * Read-only record of a loaded plugin. The constructor sets every field, and the properties only
 * return them.
 */
namespace P2CModel.NativeWrappers
{
	/// <summary>
	/// A plugin the agent loaded, with its description and memory figures.
	/// </summary>
	public class PluginInfo
	{
		private string name;
		private string description;
		/// <summary>
		/// The sizes and the heap handle are stored as the long values given; nothing here checks
		/// or converts them.
		/// </summary>
		private long commitedSize;
		private long uncommitedSize;
		private long heapHandle;

		public PluginInfo(string name, string description, long commitedSize, long uncommitedSize, long heapHandle)
		{
			this.name = name;
			this.description = description;
			this.commitedSize = commitedSize;
			this.uncommitedSize = uncommitedSize;
			this.heapHandle = heapHandle;
		}

		#region Properties

		public string Name
		{
			get { return name; }
		}

		public string Description
		{
			get { return description; }
		}

		public long CommitedSize
		{
			get { return commitedSize; }
		}

		public long UncommitedSize
		{
			get { return uncommitedSize; }
		}

		public long HeapHandle
		{
			get { return heapHandle; }
		}

		#endregion
	}
}
