using System;

namespace UtilsLib.Native
{
	/// <summary>
	/// Called by native code to get a buffer of the given size in bytes, which it then fills.
	/// </summary>
	public delegate IntPtr AllocHandler(int size);
}
