using UtilsLib.Threading;

namespace UtilsLib.Interfaces
{
	/// <summary>
	/// A node whose children can be walked one by one, each handed to a callback.
	/// </summary>
	public interface IDeterminatedNode
	{
		void DeterminatedRead(DeterminatedReadDelegate childsSender);
	}
}
