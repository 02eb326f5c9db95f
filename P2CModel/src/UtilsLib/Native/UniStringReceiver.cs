using System;
using System.Runtime.InteropServices;

namespace UtilsLib.Native
{
	/// <summary>
	/// Copies the wide string native code passes to ReceiveHandler; String stays null until then.
	/// </summary>
	public class UniStringReceiver
	{
		private StringReceiverHandler receiveHandler;
		private string str;

		public UniStringReceiver()
		{
			receiveHandler = new StringReceiverHandler(Receive);
		}

		public StringReceiverHandler ReceiveHandler
		{
			get { return receiveHandler; }
		}

		public string String
		{
			get { return str; }
		}

		private void Receive(IntPtr ptr)
		{
			str = ptr == IntPtr.Zero ? null : Marshal.PtrToStringUni(ptr);
		}
	}
}
