using System;
using P2CModel.NativeWrappers;

namespace P2CModel.Sessions
{
	/// <summary>
	/// One export run: its id, description and the observer that hears when it ends.
	/// </summary>
	public class ExportSession : IDisposable
	{
		private string sessionId;
		private string description;
		private EnumObserver sessionObserver;

		public ExportSession(string description)
		{
			this.sessionId = Guid.NewGuid().ToString();
			this.description = description;
			this.sessionObserver = new EnumObserver();
		}

		#region Properties

		public string SessionId
		{
			get { return sessionId; }
		}

		public string Description
		{
			get { return description; }
		}

		/// <summary>
		/// Hears the end of the export: the engine calls only its Finished.
		/// </summary>
		public EnumObserver SessionObserver
		{
			get { return sessionObserver; }
		}

		#endregion

		public void Dispose()
		{
			sessionObserver.Dispose();
		}
	}
}
