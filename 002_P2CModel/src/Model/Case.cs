using System;
using System.IO;
using cmn.Interfaces.CaseDB;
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
		private CaseDBProvider provider;

		public Case(string folder)
		{
			this.folder = Path.GetFullPath(folder);
			Directory.CreateDirectory(this.folder);
			caseNode = new CaseNode(Path.GetFileName(this.folder));
			provider = new CaseDBProvider(Path.Combine(this.folder, "case.xml"));
		}

		public string Folder
		{
			get { return folder; }
		}

		public CaseNode CaseNode
		{
			get { return caseNode; }
		}

		public CaseDBProvider Provider
		{
			get { return provider; }
		}

		public void Save()
		{
			provider.Save();
		}

		public void Dispose()
		{
			caseNode.Dispose();
		}
	}
}
