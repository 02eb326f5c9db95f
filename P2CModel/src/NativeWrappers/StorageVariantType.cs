/*
 * The values cast to int are what VariantDescriptorInfo passes to native code as the variant type.
 */
namespace P2CModel.NativeWrappers
{
	public enum StorageVariantType
	{
		Folder = 0,
		File = 1
	}
}
