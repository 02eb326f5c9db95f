/*
 * Wraps the native storage processor handle that Connection obtains and forwards each request with
 * the user context's handle. Every call routes its error handle through
 * BaseNativeException.Dispatch, so a failure throws before any result is used. MountSource wraps
 * the returned storage in a new StorageWrapper, which the caller then owns and disposes.
 */
using System;
using System.Runtime.InteropServices;
using UtilsLib.Native;
using P2CModel.PluginContexts;

namespace P2CModel.NativeWrappers
{
	/// <summary>
	/// Mounts evidence sources through the agent's mount plugins.
	/// </summary>
	public class StorageProcessor
	{
		#region ----------------------- Native calls --------------------

		[DllImport("P2CNative")]
		static extern IntPtr MountSource_IStorageProcessor(IntPtr self, IntPtr ctx,
			[MarshalAs(UnmanagedType.LPWStr)] string source, int sourceType,
			[MarshalAs(UnmanagedType.LPWStr)] string pluginId, out IntPtr storage);

		[DllImport("P2CNative")]
		static extern IntPtr CanMountSource_IStorageProcessor(IntPtr self, IntPtr ctx,
			[MarshalAs(UnmanagedType.LPWStr)] string path, int sourceType,
			[MarshalAs(UnmanagedType.LPWStr)] string pluginId, out int result);

		[DllImport("P2CNative")]
		static extern IntPtr GetPluginIdSource_IStorageProcessor(IntPtr self, IntPtr ctx,
			[MarshalAs(UnmanagedType.LPWStr)] string path, int sourceType, StringReceiverHandler receiver);

		#endregion

		/// <summary>
		/// Unlike a ResourceWrapper, this class never releases the handle.
		/// </summary>
		private IntPtr self;

		internal StorageProcessor(IntPtr self)
		{
			this.self = self;
		}

		/// <summary>
		/// The root storage of the source; pluginId null mounts a plain folder or file.
		/// </summary>
		public StorageWrapper MountSource(UserContext ctx, string source, int sourceType, string pluginId)
		{
			IntPtr storage;
			BaseNativeException.Dispatch(MountSource_IStorageProcessor(self, ctx.Self, source, sourceType,
				pluginId, out storage));
			return new StorageWrapper(storage);
		}

		public bool CanMountSource(UserContext ctx, string path, int sourceType, string pluginId)
		{
			int result;
			BaseNativeException.Dispatch(CanMountSource_IStorageProcessor(self, ctx.Self, path, sourceType,
				pluginId, out result));
			// Any nonzero native result means true, for example 1 or -1.
			return result != 0;
		}

		/// <summary>
		/// The first plugin that detects the source; NotSupportedNativeException when none does.
		/// </summary>
		public string GetPluginIdSource(UserContext ctx, string path, int sourceType)
		{
			// The receiver collects the plugin id during the native call, and it is read only
			// after Dispatch returns without throwing.
			UniStringReceiver receiver = new UniStringReceiver();
			BaseNativeException.Dispatch(GetPluginIdSource_IStorageProcessor(self, ctx.Self, path,
				sourceType, receiver.ReceiveHandler));
			return receiver.String;
		}
	}
}
