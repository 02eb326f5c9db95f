/*
 * Tracks live ResourceWrapper objects in a static, lock-protected list and reports native and
 * process memory figures. Add and Remove keep the registry in step with wrappers as they are
 * created and released. CheckObjects treats any entry still present as left over: it disposes
 * those wrappers and throws a RefCounterCheckerException. The memory methods read counters from
 * P2CNative and kernel32. GetProcessMemoryInfo formats them into one text report, adding
 * per-plugin heap figures when a connection is given.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace P2CModel.NativeWrappers
{
	public class RefCounterChecker
	{
		/// <summary>
		/// The stack trace slot is always null, since Add stores null; access is guarded by locking
		/// this list.
		/// </summary>
		private static List<KeyValuePair<ResourceWrapper, System.Diagnostics.StackTrace>> resources = new List<KeyValuePair<ResourceWrapper, System.Diagnostics.StackTrace>>();
		
		public static uint GetProcessMemory()
		{
			uint processMemory = 0;
			// The native call fills processMemory through the ref argument; if it does not, the
			// initial 0 is returned.
			BaseNativeException.Dispatch(P2cGetProcessMemory(ref processMemory));
			return processMemory;
		}

		public static uint GetHeapSize()
		{
			uint heapSize = 0;
			BaseNativeException.Dispatch(P2cGetHeapSize(ref heapSize));
			return heapSize;
		}

		public static uint GetHeapSizeUncommited()
		{
			uint heapSize = 0;
			// Same kind of counter as GetHeapSize, read through the extended entry point with the
			// flags value 0x02.
			BaseNativeException.Dispatch(P2cGetHeapSizeEx(ref heapSize, 0x02));
			return heapSize;
		}

		public static void Add(ResourceWrapper resource)
		{
			lock (resources)
			{
                resources.Add(new KeyValuePair<ResourceWrapper, System.Diagnostics.StackTrace>(resource, null));
			}
		}

		public static void Remove(ResourceWrapper resource)
		{
			lock (resources)
			{
				// Matches by reference, not by Equals, and removes only the first match. A wrapper
				// added twice must be removed twice, and removing one that is absent does nothing.
				int count = resources.Count;
				for (int i = 0; i < count; i++)
				{
					if ((object)resources[i].Key == (object)resource)
					{
						resources.RemoveAt(i);
						break;
					}
				}
			}
		}

		[DllImport("P2CNative", EntryPoint = "P2cGetProcessMemory")]
		private static extern IntPtr P2cGetProcessMemory(ref uint processMemory);

		[DllImport("P2CNative", EntryPoint = "P2cGetHeapSize")]
		private static extern IntPtr P2cGetHeapSize(ref uint heapSize);

		[DllImport("P2CNative", EntryPoint = "P2cGetHeapSizeEx")]
		private static extern IntPtr P2cGetHeapSizeEx(ref uint heapSize, 
			UInt16 flags);

		public static void CheckObjects()
		{
			lock (resources)
			{

                try
                {
                    if (resources.Count > 0)
                    {
                        // Built from the list while it still holds every leftover entry in
                        // registration order.
                        RefCounterCheckerException exception = new RefCounterCheckerException(resources);

                        // Reversing makes the most recently added wrappers get disposed first.
                        resources.Reverse();
                        // Disposing from a copy keeps the loop valid if a Dispose call changes the
                        // list on this thread, which the lock allows because Monitor locks are
                        // re-entrant.
                        KeyValuePair<ResourceWrapper, System.Diagnostics.StackTrace>[] resourcesArray = resources.ToArray();
                        foreach (KeyValuePair<ResourceWrapper, System.Diagnostics.StackTrace> itm in resourcesArray)
                        {
                            itm.Key.Dispose();
                        }

                        throw exception;
                    }
                }
                finally
                {
                    // Runs whether the leak exception is thrown or a Dispose throws, so the next
                    // CheckObjects starts from an empty registry.
                    resources.Clear();
                }

			}
		}

		/// <summary>
		/// Field order and sizes follow the Win32 MEMORYSTATUSEX layout that GlobalMemoryStatusEx
		/// fills.
		/// </summary>
		public struct MEMORYSTATUSEX 
		{
			public uint dwLength;
			public uint dwMemoryLoad;
			public ulong ullTotalPhys;
			public ulong ullAvailPhys; 
			public ulong ullTotalPageFile; 
			public ulong ullAvailPageFile; 
			public ulong ullTotalVirtual; 
			public ulong ullAvailVirtual; 
			public ulong ullAvailExtendedVirtual;
		}; 

		public static string GetProcessMemoryInfo(Connection connection)
		{
			StringBuilder strBuilder = new StringBuilder();

            MEMORYSTATUSEX memStat = new MEMORYSTATUSEX();
            // GlobalMemoryStatusEx requires dwLength to hold the structure size before the call.
            memStat.dwLength = (uint)Marshal.SizeOf(memStat);
			// A zero return means failure, and then the system memory lines are left out of the
			// report.
			if (GlobalMemoryStatusEx(ref memStat) > 0)
			{
				strBuilder.Append(string.Format("\r\n\tPercent of memory in use - {0}%", memStat.dwMemoryLoad));
				// Bytes are divided by 1024 and formatted with '#,#', so 2097152 bytes prints as
				// 2,048; a value of 0 prints as an empty string with this format.
				strBuilder.Append(string.Format("\r\n\tTotal Kb of physical memory - {0:#,#}", memStat.ullTotalPhys / 1024));
				strBuilder.Append(string.Format("\r\n\tFree Kb of physical memory - {0:#,#}", memStat.ullAvailPhys / 1024));
				strBuilder.Append(string.Format("\r\n\tTotal Kb of virtual memory - {0:#,#}", memStat.ullTotalVirtual / 1024));
				strBuilder.Append(string.Format("\r\n\tFree Kb of virtual memory - {0:#,#}", memStat.ullAvailVirtual / 1024));
			}

			strBuilder.Append(string.Format("\r\n\tProcess memory Kb - {0:#,#} ({1:#,#})\r\n",
				System.Diagnostics.Process.GetCurrentProcess().PrivateMemorySize64 / 1024,
				System.Diagnostics.Process.GetCurrentProcess().VirtualMemorySize64 / 1024));

			// Passing true forces a collection before measuring; this figure is in bytes, not Kb.
			strBuilder.Append(string.Format("\r\n\tp2c Managed - {0:#,#}", System.GC.GetTotalMemory(true)));
			strBuilder.Append(string.Format("\r\n\tp2c Native - {0:#,#} ({1:#,#})", GetHeapSize(), GetHeapSizeUncommited()));

			// Without a connection the report ends after the native heap line.
			if (connection != null)
			{
				List<PluginInfo> plugInInfoList = connection.AgentInfoProcessor.GetPluginsInfo();

				if (plugInInfoList != null)
					foreach (PluginInfo info in plugInInfoList)
					{
						// HeapHandle prints as hexadecimal with at least two digits.
						strBuilder.Append(string.Format("\r\n\t{0} - {1:#,#} ({2:#,#}) - heap 0x{3:X2}",
							info.Name,
							info.CommitedSize,
							info.UncommitedSize,
							info.HeapHandle));

					}
			}

			return strBuilder.ToString();
		}

		[DllImport("kernel32", SetLastError=true)]
		static extern int GlobalMemoryStatusEx(ref MEMORYSTATUSEX memStat);
	}
}
