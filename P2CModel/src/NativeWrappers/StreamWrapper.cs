using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace P2CModel.NativeWrappers
{
	/// <summary>
	/// Wraps a native stream of a storage, read from its current position.
	/// </summary>
	public class StreamWrapper : ResourceWrapper
	{
		#region ----------------------- Native calls --------------------

		[DllImport("P2CNative")]
		static extern IntPtr GetLength_IStream(IntPtr self, out long length);

		[DllImport("P2CNative")]
		static extern IntPtr Read_IStream(IntPtr self, [In, Out] byte[] buffer, int offset, int count, out int read);

		#endregion

		internal StreamWrapper(IntPtr self)
			: base(self)
		{
		}

		public long Length
		{
			get
			{
				long length;
				BaseNativeException.Dispatch(GetLength_IStream(Self, out length));
				return length;
			}
		}

		/// <summary>
		/// Returns the number of bytes read, 0 at the end of the stream.
		/// </summary>
		public int Read(byte[] buffer, int offset, int count)
		{
			if (buffer == null)
				throw new ArgumentNullException("buffer");
			if (offset < 0 || count < 0 || offset + count > buffer.Length)
				throw new ArgumentOutOfRangeException("count");

			int read;
			BaseNativeException.Dispatch(Read_IStream(Self, buffer, offset, count, out read));
			return read;
		}

		public byte[] ReadToEnd()
		{
			using (MemoryStream result = new MemoryStream())
			{
				byte[] buffer = new byte[65536];
				int read;
				while ((read = Read(buffer, 0, buffer.Length)) > 0)
					result.Write(buffer, 0, read);
				return result.ToArray();
			}
		}

		/// <summary>
		/// The rest of the stream as text, decoded by its byte order mark, else as UTF-8.
		/// </summary>
		public string ReadToEndEx()
		{
			using (StreamReader reader = new StreamReader(new MemoryStream(ReadToEnd()), Encoding.UTF8, true))
			{
				return reader.ReadToEnd();
			}
		}
	}
}
