using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using UtilsLib.Native;
using UtilsLib.Utills;

namespace P2CModel.NativeWrappers
{
	/// <summary>
	/// Tells which plugins the agent loaded and hands it the storages it skips.
	/// </summary>
	public class AgentInfoProcessor
	{
		[DllImport("P2CNative")]
		static extern IntPtr GetPluginsInfo_IAgentInfoProcessor(IntPtr self, AllocHandler allocHandler);

		[DllImport("P2CNative")]
		static extern IntPtr SetSkipList_IAgentInfoProcessor(IntPtr self, bool replace, byte[] buffer, Int64 bufferSize);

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

		/// <summary>
		/// Hands the agent the skip list that SkipInfoBuilder made: the storages it names are left
		/// out of what the agent enumerates. With replace the list kept so far is dropped, else the
		/// new storages join it.
		/// </summary>
		public void SetSkipList(bool replace, byte[] skipInfo)
		{
			BaseNativeException.Dispatch(SetSkipList_IAgentInfoProcessor(self, replace, skipInfo, skipInfo.Length));
		}
	}
}
