using System;
using System.Runtime.InteropServices;
using P2CModel.NativeWrappers;

namespace P2CModel.PluginContexts
{
	/// <summary>
	/// The user's context on a connection, passed to the plugins' calls.
	/// </summary>
	public class UserContext : ResourceWrapper
	{
		[DllImport("P2CNative")]
		static extern IntPtr Create_IUserContext(IntPtr connection, out IntPtr context);

		public UserContext(Connection connection)
			: base(Create(connection))
		{
		}

		private static IntPtr Create(Connection connection)
		{
			IntPtr context;
			BaseNativeException.Dispatch(Create_IUserContext(connection.Self, out context));
			return context;
		}
	}
}
