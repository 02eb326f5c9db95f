/*
 * Creates a native observer, registers three managed callbacks on it, and raises those callbacks
 * as the StorageFound, ProgressExtended and Finished events. If a handler clears its flag or
 * throws, the callback writes 0 into the native continue flag. A thrown exception is stored, and
 * RethrowCallbackException later throws it with its original stack trace.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;

namespace P2CModel.NativeWrappers
{
	/// <summary>
	/// Receives the callbacks of a native enumeration or direct export and raises them as events.
	/// An exception thrown by a handler stops the operation and is kept for the caller to rethrow,
	/// since it cannot pass through native frames.
	/// </summary>
	public class EnumObserver : ResourceWrapper
	{
		#region ----------------------- Native calls --------------------

		private delegate void NativeStorageFoundHandler(IntPtr storage, ref int continue_);
		private delegate void NativeProgressHandler(IntPtr buffer, int size, ref int continue_);
		private delegate void NativeFinishedHandler(int status);

		[DllImport("P2CNative")]
		static extern IntPtr Create_IObserver(out IntPtr observer);

		[DllImport("P2CNative")]
		static extern IntPtr Advise_IObserver(IntPtr self, NativeStorageFoundHandler found,
			NativeProgressHandler progress, NativeFinishedHandler finished);

		#endregion

		// Kept in fields so the delegates live as long as native code may call them.
		private NativeStorageFoundHandler foundHandler;
		private NativeProgressHandler progressHandler;
		private NativeFinishedHandler finishedHandler;
		private Exception callbackException;

		public event StorageFoundDelegate StorageFound;
		public event ProgressExtendedDelegate ProgressExtended;
		public event FinishedDelegate Finished;

		public EnumObserver()
			: base(Create())
		{
			// The delegates are stored in fields before Advise hands them to native code.
			foundHandler = new NativeStorageFoundHandler(OnStorageFound);
			progressHandler = new NativeProgressHandler(OnProgress);
			finishedHandler = new NativeFinishedHandler(OnFinished);
			BaseNativeException.Dispatch(Advise_IObserver(Self, foundHandler, progressHandler, finishedHandler));
		}

		private static IntPtr Create()
		{
			IntPtr observer;
			BaseNativeException.Dispatch(Create_IObserver(out observer));
			return observer;
		}

		internal Exception CallbackException
		{
			get { return callbackException; }
			set { callbackException = value; }
		}

		internal void RethrowCallbackException()
		{
			// The field is cleared before the throw, so a second call does nothing.
			Exception ex = callbackException;
			callbackException = null;
			if (ex != null)
				ExceptionDispatchInfo.Capture(ex).Throw();
		}

		#region Callbacks

		private void OnStorageFound(IntPtr storage, ref int continue_)
		{
			// The wrapper is made before any handler runs. With no subscriber it is disposed at
			// once, so the native storage is released.
			StorageWrapper wrapper = new StorageWrapper(storage);
			try
			{
				StorageFoundDelegate handler = StorageFound;
				bool go = true;
				if (handler != null)
					handler(wrapper, ref go);
				else
					wrapper.Dispose();
				if (!go)
					continue_ = 0;
			}
			catch (Exception ex)
			{
				callbackException = ex;
				continue_ = 0;
			}
		}

		private void OnProgress(IntPtr buffer, int size, ref int continue_)
		{
			try
			{
				ProgressExtendedDelegate handler = ProgressExtended;
				if (handler == null)
					return;
				// The native buffer is copied into a managed array of size bytes before the
				// handler sees it. With no subscriber, nothing is copied.
				byte[] data = new byte[size];
				Marshal.Copy(buffer, data, 0, size);
				bool go = true;
				handler(data, ref go);
				if (!go)
					continue_ = 0;
			}
			catch (Exception ex)
			{
				callbackException = ex;
				continue_ = 0;
			}
		}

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
				// An exception stored earlier by the found or progress callback is kept, not
				// replaced by one from Finished.
				if (callbackException == null)
					callbackException = ex;
			}
		}

		#endregion
	}
}
