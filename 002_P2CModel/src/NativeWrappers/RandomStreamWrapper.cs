using System;
using System.Runtime.InteropServices;

namespace P2CModel.NativeWrappers
{
	/// <summary>
	/// A stream whose position can be read and set.
	/// </summary>
	public class RandomStreamWrapper : StreamWrapper
	{
		#region ----------------------- Native calls --------------------

		[DllImport("P2CNative")]
		static extern IntPtr GetPosition_IStream(IntPtr self, out long position);

		[DllImport("P2CNative")]
		static extern IntPtr Seek_IStream(IntPtr self, long position);

		#endregion

		internal RandomStreamWrapper(IntPtr self)
			: base(self)
		{
		}

		public long Position
		{
			get
			{
				long position;
				BaseNativeException.Dispatch(GetPosition_IStream(Self, out position));
				return position;
			}
			set
			{
				BaseNativeException.Dispatch(Seek_IStream(Self, value));
			}
		}
	}
}
