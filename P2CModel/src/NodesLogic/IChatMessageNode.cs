/*
 * A read-only chat message: its timestamp, text, nickname and a system flag.
 */
using System;

namespace P2CModel.NodesLogic
{
	public interface IChatMessageNode
	{
		DateTime TimeStamp { get; }
		string MessageText { get; }
		string NickName { get; }
		bool IsSystem { get; }
	}
}
