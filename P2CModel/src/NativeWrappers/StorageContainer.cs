using System;
using System.Runtime.InteropServices;

namespace P2CModel.NativeWrappers
{
	/// <summary>
	/// A native property container; the exports take it as their options.
	/// </summary>
	public class StorageContainer : ResourceWrapper
	{
		[DllImport("P2CNative")]
		static extern IntPtr Create_IStorageContainer(out IntPtr container);

		public StorageContainer()
			: base(Create())
		{
		}

		private static IntPtr Create()
		{
			IntPtr container;
			BaseNativeException.Dispatch(Create_IStorageContainer(out container));
			return container;
		}
	}
}
