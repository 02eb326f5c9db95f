using System;
using System.Runtime.InteropServices;

namespace P2CModel.NativeWrappers
{
	/// <summary>
	/// The native view of a storage in an export list: its handle and variant type. Blittable, so
	/// GCHandleArrayGuard can pin it and pass its address.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public class VariantDescriptorInfo
	{
		private IntPtr storage;
		private int variantType;

		private VariantDescriptorInfo(IntPtr storage, int variantType)
		{
			this.storage = storage;
			this.variantType = variantType;
		}

		public static VariantDescriptorInfo Create(StorageWrapper storage)
		{
			return new VariantDescriptorInfo(storage.Self, (int)storage.VariantType);
		}
	}
}
