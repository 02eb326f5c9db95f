using System;
using System.Runtime.InteropServices;

namespace P2CModel.NativeWrappers
{
	/// <summary>
	/// Owns one native object. It is registered with RefCounterChecker while alive, so a wrapper
	/// that is never disposed shows up in CheckObjects.
	/// </summary>
	public abstract class ResourceWrapper : IDisposable
	{
		[DllImport("P2CNative")]
		static extern void Release_IUnknown(IntPtr self);

		private IntPtr self;
		private int refCounter = 1;

		protected ResourceWrapper(IntPtr self)
		{
			this.self = self;
			RefCounterChecker.Add(this);
		}

		#region Properties

		public IntPtr Self
		{
			get { return self; }
		}

		public int RefCounter
		{
			get { return refCounter; }
		}

		#endregion

		/// <summary>
		/// Releases the native object once; later calls do nothing.
		/// </summary>
		public virtual void Dispose()
		{
			lock (this)
			{
				if (refCounter == 0)
					return;
				refCounter--;
				Release_IUnknown(self);
			}
			RefCounterChecker.Remove(this);
		}

		public override string ToString()
		{
			return string.Format("{0} 0x{1:X}", GetType().Name, self.ToInt64());
		}
	}
}
