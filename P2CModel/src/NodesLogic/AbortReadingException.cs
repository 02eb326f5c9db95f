using System;

namespace P2CModel.NodesLogic
{
	/// <summary>
	/// Thrown to leave a walk over nodes that its owner stopped.
	/// </summary>
	public class AbortReadingException : Exception
	{
	}
}
