using System;
using System.IO;
using cmn.Interfaces.CaseDB;
using P2CModel.Nodes;
using P2CModel.Nodes.Hashes;
using P2CModel.Nodes.Storage.Case;
using P2CModel.NodesLogic;
using UtilsLib.Generic;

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
		private HashesRootNode hashesRootNode;
		private BookmarkFolderNode bookmarksRootNode;
		private bool mountingSaved;

		public Case(string folder)
		{
			this.folder = Path.GetFullPath(folder);
			Directory.CreateDirectory(this.folder);
			caseNode = new CaseNode(Path.GetFileName(this.folder));
			provider = new CaseDBProvider(Path.Combine(this.folder, "case.xml"));
			hashesRootNode = new HashesRootNode(provider);
			bookmarksRootNode = new BookmarkFolderNode(null, provider.Bookmarks, provider);
			caseNode.Inserted += new NodeInsertedDelegate(caseNode_Inserted);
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

		public CaseInfo Info
		{
			get { return provider.Info; }
		}

		public HashesRootNode HashesRootNode
		{
			get { return hashesRootNode; }
		}

		public BookmarkFolderNode BookmarksRootNode
		{
			get { return bookmarksRootNode; }
		}

		public void Save()
		{
			provider.Save();
		}

		/// <summary>
		/// Mounts the evidence noted in the case data; a source that cannot be mounted now is
		/// reported and stays noted.
		/// </summary>
		internal void MountSavedEvidence()
		{
			mountingSaved = true;
			try
			{
				foreach (MountPointData data in provider.MountPoints)
				{
					try
					{
						caseNode.CreateMountPoint(data.Source, null, data.SourceType, data.IpAddress, data.Port,
							data.PluginId, new ObjectRef<MountPointNode>(null));
					}
					catch (Exception ex)
					{
						Model.MainModel.OnProcessException(ex);
					}
				}
			}
			finally
			{
				mountingSaved = false;
			}
		}

		/// <summary>
		/// Notes each mount point made in the case data, so that a saved case mounts it again.
		/// </summary>
		private void caseNode_Inserted(INode node, INode child)
		{
			MountPointNode mountPoint = child as MountPointNode;
			if (mountPoint != null && !mountingSaved)
			{
				MountPointData data = new MountPointData();
				data.Source = mountPoint.Source;
				data.SourceType = mountPoint.MountSourceType;
				data.PluginId = mountPoint.PluginId;
				data.IpAddress = mountPoint.Connection.IpAddress;
				data.Port = mountPoint.Connection.Port;
				lock (provider.SyncTaskData)
				{
					provider.MountPoints.Add(data);
				}
			}
		}

		public void Dispose()
		{
			caseNode.Dispose();
		}
	}
}
