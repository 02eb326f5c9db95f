/*
 * Turns the error handles that native calls return into managed exceptions. Dispatch returns at
 * once on a zero handle. Otherwise it asks the native side for the handle's code and message,
 * frees the handle, and throws the subclass that the code selects.
 */
using System;
using System.Runtime.InteropServices;
using UtilsLib.Native;

namespace P2CModel.NativeWrappers
{
	/// <summary>
	/// An error reported by the native engine. Native calls return an error handle (IntPtr.Zero
	/// for success) that Dispatch reads, frees and throws as the matching subclass.
	/// </summary>
	public class BaseNativeException : Exception
	{
		#region ----------------------- Native calls --------------------

		[DllImport("P2CNative")]
		static extern int GetInfo_INativeError(IntPtr error, StringReceiverHandler messageReceiver);

		[DllImport("P2CNative")]
		static extern void Release_INativeError(IntPtr error);

		#endregion

		private const int OpenFailedCode = 2;
		private const int Win32FailCode = 3;
		private const int NotSupportedCode = 4;
		private const int InterruptedCode = 5;

		internal BaseNativeException(string message)
			: base(message)
		{
		}

		public static void Dispatch(IntPtr error)
		{
			if (error == IntPtr.Zero)
				return;

			UniStringReceiver receiver = new UniStringReceiver();
			int code;
			try
			{
				// The handle is released in finally, so it is freed even if the query throws. The
				// message is read afterwards from the managed receiver.
				code = GetInfo_INativeError(error, receiver.ReceiveHandler);
			}
			finally
			{
				Release_INativeError(error);
			}

			string message = receiver.String;
			// Codes 2 to 5 each select a subclass. Any other code, such as 0 or 1, throws
			// BaseNativeException itself.
			switch (code)
			{
				case OpenFailedCode:
					throw new OpenFailedException(message);
				case Win32FailCode:
					throw new Win32FailNativeException(message);
				case NotSupportedCode:
					throw new NotSupportedNativeException(message);
				case InterruptedCode:
					throw new InterruptedException(message);
				default:
					throw new BaseNativeException(message);
			}
		}
	}
}
