using P2CModel.NativeWrappers;

namespace Common
{
	/// <summary>
	/// The connections the controls work through.
	/// </summary>
	public static class ConnectionManager
	{
		/// <summary>
		/// The agent on this machine.
		/// </summary>
		public static Connection LocalConnection
		{
			get { return Connection.Local; }
		}
	}
}
