using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using UtilsLib.Native;
using UtilsLib.Utills;

namespace P2CModel.NativeWrappers
{
	/// <summary>
	/// Tells which plugins the agent loaded.
	/// </summary>
	public class AgentInfoProcessor
	{
		[DllImport("P2CNative")]
		static extern IntPtr GetPluginsInfo_IAgentInfoProcessor(IntPtr self, AllocHandler allocHandler);

		private IntPtr self;

		internal AgentInfoProcessor(IntPtr self)
		{
			this.self = self;
		}

		/// <summary>
		/// Buffer: Int32 count, then per plugin wide strings name and description, Int64 committed
		/// and uncommitted bytes and Int64 heap handle.
		/// </summary>
		public List<PluginInfo> GetPluginsInfo()
		{
			Allocator<byte> allocator = null;
			using (allocator = new Allocator<byte>())
			{
				BaseNativeException.Dispatch(GetPluginsInfo_IAgentInfoProcessor(self, allocator.AllocMethod));
			}

			List<PluginInfo> plugins = new List<PluginInfo>();
			using (BinaryReader br = new BinaryReader(new MemoryStream(allocator.AllocArray)))
			{
				int count = br.ReadInt32();
				for (int i = 0; i < count; i++)
				{
					string name = (string)ParseHelper.ReadWString(br);
					string description = (string)ParseHelper.ReadWString(br);
					long commited = br.ReadInt64();
					long uncommited = br.ReadInt64();
					plugins.Add(new PluginInfo(name, description, commited, uncommited, br.ReadInt64()));
				}
			}
			return plugins;
		}
	}
}
