/*
 * Wraps a native export processor handle and forwards three kinds of export request to the
 * P2CNative library. Each public method turns managed lists into forms the native side can take,
 * then makes one P/Invoke call with the handle held in self. URL exports get a length-prefixed
 * binary buffer. Path exports get an array of storage descriptor pointers plus string arrays.
 * Every native call returns an IntPtr that goes straight to BaseNativeException.Dispatch, so the
 * status is handled there rather than returned to the caller. The two path-based methods differ
 * mainly in whether they report through an export session or through an EnumObserver.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.IO;
using System.Text;
using UtilsLib.Native;
using UtilsLib.Utills;

namespace P2CModel.NativeWrappers
{
	public class ExportProcessor
	{
		/// <summary>
		/// Takes the URL and path lists packed into one byte buffer together with its size, instead
		/// of as separate string arrays.
		/// </summary>
		[DllImport("P2CNative", EntryPoint = "ExportByURL_ExportProcessor")]
		private static extern IntPtr ExportByURL_ExportProcessor(
			IntPtr self,
			IntPtr ctx,
			[MarshalAs(UnmanagedType.LPWStr)] string sessionId,
			[MarshalAs(UnmanagedType.LPWStr)] string description,
			[MarshalAs(UnmanagedType.LPWStr)] string pluginId,
			byte[] buffer,
			Int64 bufferSize,
			IntPtr rootStorageSelf,
			int rootStorageType,
			IntPtr optionsStorage,
			[MarshalAs(UnmanagedType.LPWStr)] string fullFileName,
			IntPtr sessionObserver);

		/// <summary>
		/// Only varStorageArrayCount carries a length; pathsArray and databaseUrlsArray are
		/// marshalled as LPWStr arrays with no count passed beside them.
		/// </summary>
		[DllImport("P2CNative", EntryPoint = "ExportByPath_ExportProcessor")]
		private static extern IntPtr ExportByPath_ExportProcessor(
			IntPtr self,
			IntPtr ctx,
			[MarshalAs(UnmanagedType.LPWStr)] string sessionId,
			[MarshalAs(UnmanagedType.LPWStr)] string description,
			[MarshalAs(UnmanagedType.LPWStr)] string pluginId,
			IntPtr[] varStorageArray,
			[MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] pathsArray,
			Int32 varStorageArrayCount,
			IntPtr optionsStorage,
			[MarshalAs(UnmanagedType.LPWStr)] string fullFileName,
			IntPtr sessionObserver,
			[MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] databaseUrlsArray);

		/// <summary>
		/// Same shape as ExportByPath_ExportProcessor, but without session id and description, and
		/// with an enumeration observer in place of the session observer.
		/// </summary>
		[DllImport("P2CNative", EntryPoint = "ExportByPathDirect_ExportProcessor")]
		private static extern IntPtr ExportByPathDirect_ExportProcessor(
			IntPtr self,
			IntPtr ctx,
			[MarshalAs(UnmanagedType.LPWStr)] string pluginId,
			IntPtr[] varStorageArray,
			[MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] pathsArray,
			Int32 varStorageArrayCount,
			IntPtr optionsStorage,
			[MarshalAs(UnmanagedType.LPWStr)] string fullFileName,
			IntPtr enumObserver,
			[MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] databaseUrlsArray);

		/// <summary>
		/// Native object pointer passed as the first argument of every call; only the internal
		/// constructor sets it.
		/// </summary>
		private IntPtr self = IntPtr.Zero;

		internal ExportProcessor(IntPtr self)
		{
			this.self = self;
		}

		public void ExportByPathDirect(P2CModel.PluginContexts.UserContext ctx, string pluginId, List<StorageWrapper> 
			storages, List<string> paths, StorageContainer options, string fullPath, EnumObserver enumObserver,
			List<string> databaseUrls)
		{
			List<VariantDescriptorInfo> descriptors = new List<VariantDescriptorInfo>();
            foreach (StorageWrapper storage in storages)
                descriptors.Add(VariantDescriptorInfo.Create(storage));

			// The guard's PtrArray is used only inside this block, so whatever the guard holds for
			// the descriptors is released only after the native call has returned.
			using (GCHandleArrayGuard guard = new GCHandleArrayGuard(descriptors))
			{
				BaseNativeException.Dispatch(ExportByPathDirect_ExportProcessor(
					self,
					ctx.Self,
					pluginId,
					guard.PtrArray,
					paths.ToArray(),
					descriptors.Count,
					options.Self,
					fullPath,
					enumObserver.Self, databaseUrls.ToArray()));
			}
		}

		public void ExportByURL(P2CModel.PluginContexts.UserContext ctx, P2CModel.Sessions.ExportSession exportSession, 
			string pluginId, List<string> URLs, StorageWrapper rootStorage, List<string> paths, 
			StorageContainer options, string fullPath)
		{
			using(MemoryStream stream = new MemoryStream())
			using(BinaryWriter writer = new BinaryWriter(stream, Encoding.Unicode))
			{
				// Layout: an Int32 URL count, each URL through ParseHelper.WriteWString, then an
				// Int32 path count and each path the same way. For 2 URLs and 1 path, the buffer
				// starts with Int32 2, and Int32 1 follows the second URL.
				writer.Write(URLs.Count);
				foreach(string str in URLs)
					ParseHelper.WriteWString(writer, str);

				writer.Write(paths.Count);
				foreach(string str in paths)
					ParseHelper.WriteWString(writer, str);

				// Pushes any bytes the writer still holds into the stream before its buffer and
				// length are read below.
				writer.Flush();

                // GetBuffer returns the stream's whole backing array, which can be longer than the
                // data written, so stream.Length is what tells the native side the real size.
                BaseNativeException.Dispatch(ExportByURL_ExportProcessor(
					self,
					ctx.Self,
					exportSession.SessionId,
					exportSession.Description,
					pluginId,
					stream.GetBuffer(),
					stream.Length,
					rootStorage.Self,
					(int)rootStorage.VariantType,
					options.Self, fullPath, exportSession.SessionObserver.Self)); 
			}
		}

		public void ExportByPath(P2CModel.PluginContexts.UserContext ctx, P2CModel.Sessions.ExportSession exportSession,
			string pluginId, List<StorageWrapper> storages, List<string> paths, StorageContainer options, 
			string fullPath, List<string> databaseUrls)
		{
			// One descriptor per storage in list order, so descriptors.Count passed below equals
			// storages.Count.
			List<VariantDescriptorInfo> descriptors = new List<VariantDescriptorInfo>();
			foreach(StorageWrapper storage in storages)
				descriptors.Add(VariantDescriptorInfo.Create(storage));

			using(GCHandleArrayGuard guard = new GCHandleArrayGuard(descriptors))
			{
				BaseNativeException.Dispatch(ExportByPath_ExportProcessor(
					self,
					ctx.Self,
					exportSession.SessionId,
					exportSession.Description,
					pluginId,
					guard.PtrArray,
					paths.ToArray(),
					descriptors.Count,
					options.Self, fullPath, exportSession.SessionObserver.Self, databaseUrls.ToArray())); 
			}
		}
	}
}
