using System;

namespace P2CTypes
{
	/// <summary>
	/// The kind of evidence a stream detector recognised.
	/// </summary>
	public enum DetectCategoryType : byte
	{
		Unknown = 0,
		Chat = 1,
		Mail = 2,
		Browser = 3,
		Archive = 4,
		Registry = 5,
		Document = 6
	}
}
