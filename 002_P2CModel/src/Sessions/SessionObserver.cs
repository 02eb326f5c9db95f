using System;
using System.Runtime.InteropServices;
using P2CModel.NativeWrappers;

namespace P2CModel.Sessions
{
	/// <summary>
	/// Hears the end of a native session (an export); Finished fires with its status.
	/// </summary>
	public class SessionObserver : ResourceWrapper
	{
		#region ----------------------- Native calls --------------------

		private delegate void NativeFinishedHandler(int status);

		[DllImport("P2CNative")]
		static extern IntPtr Create_IObserver(out IntPtr observer);

		[DllImport("P2CNative")]
		static extern IntPtr Advise_IObserver(IntPtr self, IntPtr found, IntPtr progress,
			NativeFinishedHandler finished);

		#endregion

		// Kept in a field so the delegate lives as long as native code may call it.
		private NativeFinishedHandler finishedHandler;

		public event FinishedDelegate Finished;

		public SessionObserver()
			: base(Create())
		{
			finishedHandler = new NativeFinishedHandler(OnFinished);
			BaseNativeException.Dispatch(Advise_IObserver(Self, IntPtr.Zero, IntPtr.Zero, finishedHandler));
		}

		private static IntPtr Create()
		{
			IntPtr observer;
			BaseNativeException.Dispatch(Create_IObserver(out observer));
			return observer;
		}

		/// <summary>
		/// An exception of a handler cannot pass through native frames, so it is reported and
		/// dropped.
		/// </summary>
		private void OnFinished(int status)
		{
			try
			{
				FinishedDelegate handler = Finished;
				if (handler != null)
					handler((NativeStatus)status);
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine(ex);
			}
		}
	}
}
