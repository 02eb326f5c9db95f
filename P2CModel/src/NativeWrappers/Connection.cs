/*
 * Opens a native connection to an agent at an address and port, then fetches the four processors
 * it exposes by index 0 to 3. Each native call's error handle goes through
 * BaseNativeException.Dispatch, so a failed connect or lookup throws out of the constructor and no
 * object is made. Local lazily builds one shared connection to the loopback address under a lock.
 */
using System;
using System.Runtime.InteropServices;

namespace P2CModel.NativeWrappers
{
	/// <summary>
	/// A connection to an engine agent and the processors it hands out, which live as long as it.
	/// </summary>
	public class Connection
	{
		#region ----------------------- Native calls --------------------

		[DllImport("P2CNative")]
		static extern IntPtr Connect_IConnection([MarshalAs(UnmanagedType.LPWStr)] string ipAddress, int port,
			out IntPtr connection);

		[DllImport("P2CNative")]
		static extern IntPtr GetProcessor_IConnection(IntPtr self, int which, out IntPtr processor);

		#endregion

		private const string LocalAddress = "127.0.0.1";
		private const int LocalPort = 5150;
		private static Connection local;
		private static object localLock = new object();

		private IntPtr self;
		private string ipAddress;
		private int port;
		private StorageProcessor storageProcessor;
		private AgentInfoProcessor agentInfoProcessor;
		private StreamDetectorManager streamDetectorManager;
		private ExportProcessor exportProcessor;

		public Connection(string ipAddress, int port)
		{
			// This must run first, because GetProcessor passes self, which holds a handle only
			// after this call succeeds.
			BaseNativeException.Dispatch(Connect_IConnection(ipAddress, port, out self));
			this.ipAddress = ipAddress;
			this.port = port;
			// Indices 0, 1, 2 and 3 go to the storage, agent info, stream detector and export
			// wrappers, in that order.
			storageProcessor = new StorageProcessor(GetProcessor(0));
			agentInfoProcessor = new AgentInfoProcessor(GetProcessor(1));
			streamDetectorManager = new StreamDetectorManager(GetProcessor(2));
			exportProcessor = new ExportProcessor(GetProcessor(3));
		}

		/// <summary>
		/// The one shared connection to the agent on this machine.
		/// </summary>
		public static Connection Local
		{
			get
			{
				// The lock makes the null check and the creation one step, so concurrent first
				// calls build a single connection. If construction throws, local stays null and
				// the next call tries again.
				lock (localLock)
				{
					if (local == null)
						local = new Connection(LocalAddress, LocalPort);
					return local;
				}
			}
		}

		#region Properties

		internal IntPtr Self
		{
			get { return self; }
		}

		public string IpAddress
		{
			get { return ipAddress; }
		}

		public int Port
		{
			get { return port; }
		}

		public StorageProcessor StorageProcessor
		{
			get { return storageProcessor; }
		}

		public AgentInfoProcessor AgentInfoProcessor
		{
			get { return agentInfoProcessor; }
		}

		public StreamDetectorManager StreamDetectorManager
		{
			get { return streamDetectorManager; }
		}

		public ExportProcessor ExportProcessor
		{
			get { return exportProcessor; }
		}

		#endregion

		private IntPtr GetProcessor(int which)
		{
			IntPtr processor;
			BaseNativeException.Dispatch(GetProcessor_IConnection(self, which, out processor));
			return processor;
		}
	}
}
