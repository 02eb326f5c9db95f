using UtilsLib.Generic;
using UtilsLib.Interfaces;

namespace UtilsLib.Threading
{
	/// <summary>
	/// Receives one child of a determinated walk; setting continue_ to false stops the walk.
	/// </summary>
	public delegate void DeterminatedReadDelegate(IDeterminatedNode node, ObjectRef<bool> continue_);
}
