using System;
using System.IO;
using P2CModel.Nodes.Storage.Case;

namespace P2CModel.Model
{
	/// <summary>
	/// A case: the folder that holds it and the tree of its evidence.
	/// </summary>
	public class Case : IDisposable
	{
		private string folder;
		private CaseNode caseNode;

		public Case(string folder)
		{
			this.folder = Path.GetFullPath(folder);
			Directory.CreateDirectory(this.folder);
			caseNode = new CaseNode(Path.GetFileName(this.folder));
		}

		public string Folder
		{
			get { return folder; }
		}

		public CaseNode CaseNode
		{
			get { return caseNode; }
		}

		public void Dispose()
		{
			caseNode.Dispose();
		}
	}
}
