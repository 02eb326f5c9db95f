using System.IO;
using P2CModel.NativeWrappers;

namespace P2CModel.NodesLogic
{
	/// <summary>
	/// A file whose icon comes from its name's extension, where the name has one to check.
	/// </summary>
	public class DetectingFileNode : StorageNode
	{
		public DetectingFileNode(INode parent, StorageWrapper storage)
			: base(parent, storage)
		{
		}

		public override bool IsContainer
		{
			get { return false; }
		}

		public virtual bool NeedExtensionCheck()
		{
			return true;
		}

		public override string IconName
		{
			get
			{
				if (NeedExtensionCheck() && Path.HasExtension(Name))
				{
					return "file" + Path.GetExtension(Name).ToLower();
				}
				return "file";
			}
		}
	}
}
