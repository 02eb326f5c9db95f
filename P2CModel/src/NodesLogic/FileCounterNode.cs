/*
 * A storage folder node that also serves as an ICounterManager by passing every counter call to a
 * DefaultCounterManager built on itself. ShowCounters puts a file count and a total size into the
 * property bag. It first removes the two specs an earlier call added, so a new count replaces the
 * old one instead of adding to it. Dispose stops forced computing before the folder itself is
 * released.
 */
using P2CModel.CounterLogic;
using P2CModel.NativeWrappers;
using UtilsLib.PropertyUtils;

namespace P2CModel.NodesLogic
{
	/// <summary>
	/// A file system root, whose files and their sizes are counted below it.
	/// </summary>
	public class FileCounterNode : StorageFolderNode, ICounterManager
	{
		private DefaultCounterManager counterManager;
		/// <summary>
		/// The two specs that ShowCounters added last; null until it is first called.
		/// </summary>
		private PropertySpec[] counterSpecs;

		public FileCounterNode(INode parent, StorageWrapper storage)
			: base(parent, storage)
		{
			counterManager = new DefaultCounterManager(this);
		}

		protected override IReader CreateReader()
		{
			return new FileCounterNodeReader(this);
		}

		#region ICounterManager Members

		public bool ForceComputingCompleted
		{
			get { return counterManager.ForceComputingCompleted; }
		}

		public bool ForceComputingRunning
		{
			get { return counterManager.ForceComputingRunning; }
		}

		public void StartForceCompute()
		{
			counterManager.StartForceCompute();
		}

		public void StopForceCompute()
		{
			counterManager.StopForceCompute();
		}

		#endregion

		/// <summary>
		/// Shows the counters as properties, in place of those of an earlier count.
		/// </summary>
		internal void ShowCounters(int filesCount, long filesSize)
		{
			if (counterSpecs != null)
			{
				foreach (PropertySpec spec in counterSpecs)
				{
					PropertyBag.Properties.Remove(spec);
				}
			}
			counterSpecs = new PropertySpec[] {
				CreatePropertySpec("files_counter", DefaultPropertyCategory, filesCount),
				CreatePropertySpec("files_size_counter", DefaultPropertyCategory, filesSize) };
			PropertyBag.Properties.AddRange(counterSpecs);
		}

		public override void Dispose()
		{
			// Forced computing is stopped before base.Dispose releases the storage and the
			// children.
			counterManager.StopForceCompute();
			base.Dispose();
		}

		internal class FileCounterNodeReader : StorageFolderNodeReader
		{
			public FileCounterNodeReader(StorageNode storageNode)
				: base(storageNode)
			{
			}
		}
	}
}
