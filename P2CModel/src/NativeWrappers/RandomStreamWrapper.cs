using System;
using System.Runtime.InteropServices;

namespace P2CModel.NativeWrappers
{
	/// <summary>
	/// A stream whose position can be set.
	/// </summary>
	public class RandomStreamWrapper : StreamWrapper
	{
		#region ----------------------- Native calls --------------------

		[DllImport("P2CNative")]
		static extern IntPtr Seek_IStream(IntPtr self, long position);

		#endregion

		internal RandomStreamWrapper(IntPtr self)
			: base(self)
		{
		}

		/// <summary>
		/// Where the next Read starts.
		/// </summary>
		public long Position
		{
			set
			{
				BaseNativeException.Dispatch(Seek_IStream(Self, value));
			}
		}
	}
}
