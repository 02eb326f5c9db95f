using System;

namespace UtilsLib.Generic
{
	/// <summary>
	/// Disposes the guarded object at the end of a using block unless Release handed it on.
	/// </summary>
	public class DisposeGuard<T> : IDisposable where T : class, IDisposable
	{
		private T guarded;

		public DisposeGuard(T guarded)
		{
			this.guarded = guarded;
		}

		public void Release()
		{
			guarded = null;
		}

		public void Dispose()
		{
			if (guarded != null)
			{
				guarded.Dispose();
				guarded = null;
			}
		}
	}
}
