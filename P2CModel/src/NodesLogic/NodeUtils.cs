using P2CModel.NativeWrappers;
using P2CModel.Nodes.Storage.Case;

namespace P2CModel.NodesLogic
{
	public static class NodeUtils
	{
		/// <summary>
		/// The connection of the mount point that the URL names, or null.
		/// </summary>
		public static Connection GetConnectionByURL(string url)
		{
			MountPointNode mountPoint = GetMountPointByURL(url);
			return mountPoint == null ? null : mountPoint.Connection;
		}

		/// <summary>
		/// The mount point of the active case named by the URL's second part: "case:/ev/..." names
		/// the mount point "ev".
		/// </summary>
		internal static MountPointNode GetMountPointByURL(string url)
		{
			string[] parts = url.Split('?')[0].Split('/');
			INode caseNode = Model.Model.MainModel.ActiveCase.CaseNode;
			if (parts.Length < 2 || parts[0] != caseNode.URLName)
			{
				return null;
			}
			return URLNavigator.FindChild(caseNode, parts[1]) as MountPointNode;
		}
	}
}
