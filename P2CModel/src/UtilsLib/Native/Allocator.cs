using System;
using System.Runtime.InteropServices;

namespace UtilsLib.Native
{
	/// <summary>
	/// Hands native code a pinned managed array through AllocMethod; the array stays readable in
	/// AllocArray after Dispose, which only unpins it. A second allocation replaces the first.
	/// </summary>
	public class Allocator<T> : IDisposable
	{
		private AllocHandler allocMethod;
		private T[] allocArray;
		private GCHandle handle;

		public Allocator()
		{
			// Kept in a field so the delegate lives as long as native code may call it.
			allocMethod = new AllocHandler(Alloc);
		}

		#region Properties

		public AllocHandler AllocMethod
		{
			get { return allocMethod; }
		}

		/// <summary>
		/// The received data; null when native code never allocated.
		/// </summary>
		public T[] AllocArray
		{
			get { return allocArray; }
		}

		#endregion

		private IntPtr Alloc(int size)
		{
			Unpin();
			int elementSize = Marshal.SizeOf(typeof(T));
			allocArray = new T[(size + elementSize - 1) / elementSize];
			handle = GCHandle.Alloc(allocArray, GCHandleType.Pinned);
			return handle.AddrOfPinnedObject();
		}

		private void Unpin()
		{
			if (handle.IsAllocated)
				handle.Free();
		}

		public void Dispose()
		{
			Unpin();
		}
	}
}
