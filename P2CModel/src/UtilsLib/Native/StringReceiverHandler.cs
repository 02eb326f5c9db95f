using System;

namespace UtilsLib.Native
{
	/// <summary>
	/// Called by native code with a zero-terminated wide string that is valid only during the call.
	/// </summary>
	public delegate void StringReceiverHandler(IntPtr str);
}
