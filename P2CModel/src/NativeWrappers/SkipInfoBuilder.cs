using System.Collections.Generic;
using System.IO;
using P2CModel.NodesLogic;
using UtilsLib.Utills;

namespace P2CModel.NativeWrappers
{
	/// <summary>
	/// Collects the storages that the agent shall skip into the buffer that
	/// AgentInfoProcessor.SetSkipList takes: an Int32 count, then the path of each storage.
	/// </summary>
	public class SkipInfoBuilder
	{
		private List<string> paths = new List<string>();

		public void AddToSkipInfo(StorageNode node)
		{
			paths.Add(node.Storage.Path);
		}

		public byte[] BuildSkipInfo()
		{
			using (MemoryStream ms = new MemoryStream())
			using (BinaryWriter bw = new BinaryWriter(ms))
			{
				bw.Write(paths.Count);
				foreach (string path in paths)
				{
					ParseHelper.WriteWString(bw, path);
				}
				bw.Flush();
				return ms.ToArray();
			}
		}
	}
}
