/*
 * Pins each descriptor of the list for native code and keeps the pinned handles, so a using block
 * over the guard unpins them all on exit.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using P2CModel.NativeWrappers;

namespace UtilsLib.Native
{
	/// <summary>
	/// Pins each descriptor and gives their addresses in PtrArray until Dispose unpins them.
	/// </summary>
	public class GCHandleArrayGuard : IDisposable
	{
		private GCHandle[] handles;
		private IntPtr[] ptrArray;

		public GCHandleArrayGuard(List<VariantDescriptorInfo> descriptors)
		{
			handles = new GCHandle[descriptors.Count];
			ptrArray = new IntPtr[descriptors.Count];
			try
			{
				for (int i = 0; i < descriptors.Count; i++)
				{
					handles[i] = GCHandle.Alloc(descriptors[i], GCHandleType.Pinned);
					ptrArray[i] = handles[i].AddrOfPinnedObject();
				}
			}
			catch
			{
				// Handles not yet pinned are still default, and IsAllocated is false for them, so
				// Dispose frees only the ones pinned before the failure.
				Dispose();
				throw;
			}
		}

		public IntPtr[] PtrArray
		{
			get { return ptrArray; }
		}

		public void Dispose()
		{
			for (int i = 0; i < handles.Length; i++)
			{
				if (handles[i].IsAllocated)
					handles[i].Free();
			}
		}
	}
}
