/*
 * Holds one chat message read from storage. The base node feeds named streams to ProcessStream,
 * which stores the timestamp, text and sender nick in fields. The IChatMessageNode properties then
 * return those fields as they are. Streams with any other name go on to the base handling. The
 * node is a leaf that is never indexed, and it never reports itself as a system message.
 */
using System;
using P2CModel.NodesLogic;
using P2CModel.NativeWrappers;

namespace P2CModel.Nodes.Storage.Chat.Hello
{
	[NodeType("ContainsNoBinaryData")]
	[NodeType("CHAT")]
	public class Hello_MessageNode : StorageNode, IChatMessageNode
	{
		public class Hello_MessageNodeGenerator : IStorageNodeGenerator
		{
			#region IStorageNodeGenerator Members

			public StorageNode CreateNode( INode parent, StorageWrapper storage )
			{
				return new Hello_MessageNode( parent, storage );
			}

			#endregion
		}

		private DateTime timeStamp;
		private string messageText = "";
		private string nickName = "";

		public Hello_MessageNode( INode parent, StorageWrapper storage ) : base( parent, storage )
		{
		}

		public override bool CanBeIndexed
		{
			get { return false; }
		}

		protected override bool CanBeCleaned
		{
			get { return true; }
		}

		public override bool IsContainer
		{
			get { return false; }
		}

		public override string IconName
		{
			get { return "chat_message"; }
		}

		internal override string PropertyResourcePrefics
		{
			get
			{
				return "Properties.Hello.";
			}
		}

		protected override void ProcessStream( IStreamValue stream )
		{
			switch( stream.Name )
			{
				case "message time":
					// The stream value is cast to DateTimeCaster first and then converted to
					// DateTime, so a value of any other type makes the cast throw.
					timeStamp = (DateTime)(DateTimeCaster)stream.Value;
					return;
				case "message text":
					messageText = (string)stream.Value;
					// A null text becomes an empty string, so MessageText keeps its non-null
					// starting value. The nick gets no such check and can become null.
					if( messageText == null )
						messageText = "";
					return;
				case "sender nick":
					nickName = (string)stream.Value;
					return;
			}
			base.ProcessStream( stream );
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
			get { return false; }
		}

		#endregion
	}
}
