/*
 * Reads three chat message streams into fields as the record is read and passes every other stream
 * to RecordNode. Subclasses add only a generator and a resource prefix.
 */
using System;
using P2CModel.NativeWrappers;
using P2CModel.NodesLogic;

namespace P2CModel.Nodes.Storage.Chat
{
	/// <summary>
	/// A chat message: its time, text and sender come from its streams, the rest are properties.
	/// </summary>
	public abstract class ChatMessageNode : RecordNode, IChatMessageNode
	{
		/// <summary>
		/// This stays default(DateTime) when no "message time" stream is read.
		/// </summary>
		private DateTime timeStamp;
		/// <summary>
		/// These start empty, not null, so a message with no text or sender still returns a string.
		/// </summary>
		private string messageText = "";
		private string nickName = "";

		protected ChatMessageNode(INode parent, StorageWrapper storage)
			: base(parent, storage)
		{
		}

		public override string IconName
		{
			get { return "chat_message"; }
		}

		protected override void ProcessStream(IStreamValue stream)
		{
			// Names must match exactly, including case. A matched stream returns early and never
			// reaches base.ProcessStream.
			switch (stream.Name)
			{
				case "message time":
					// The value goes through DateTimeCaster's conversion to become a DateTime.
					timeStamp = (DateTime)(DateTimeCaster)stream.Value;
					return;
				case "message text":
					messageText = (string)stream.Value;
					return;
				case "sender nick":
					nickName = (string)stream.Value;
					return;
			}
			base.ProcessStream(stream);
		}

		#region IChatMessageNode Members

		public DateTime TimeStamp
		{
			get { return timeStamp; }
		}

		public string MessageText
		{
			get { return messageText; }
		}

		public string NickName
		{
			get { return nickName; }
		}

		public bool IsSystem
		{
			// This is always false for every chat program built on this class.
			get { return false; }
		}

		#endregion
	}
}
