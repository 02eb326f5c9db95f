using System;
using P2CModel.NativeWrappers;
using P2CModel.Nodes.Smart_Analyser.AdvancedSaFactories;
using P2CModel.NodesLogic;
using UtilsLib.Generic;
using UtilsLib.Interfaces;
using UtilsLib.Threading;

namespace P2CModel.Nodes.Smart_Analyser
{
	/// <summary>
	/// One system root under the smart analyser. Its children are what the detectors named in
	/// the system hive found: each stream "detector.NAME" of the hive lists paths, separated by
	/// ';', and each path gets its node by whether it is on the system.
	/// </summary>
	public class SARootNode : BaseContainerNode, IDeterminatedNode
	{
		internal const string SystemHivePath = @"windows\system32\config\system";
		private const string DetectorPrefix = "detector.";

		private INode storageNode;
		private int index;

		public SARootNode(INode parent, INode storageNode, int index)
			: base(parent)
		{
			this.storageNode = storageNode;
			this.index = index;
		}

		public override string Name
		{
			get { return string.Format(resourceManager.GetHeader("Nodes.SARoot"), index + 1, storageNode.Name); }
		}

		public override string IconName
		{
			get { return "system_root"; }
		}

		/// <summary>
		/// Walks the nodes below root by the names of a '\' separated path, reading each on the
		/// way, ignoring case; null when a part is missing. parent is the node that asks.
		/// </summary>
		public static INode OpenNodeByPath(INode root, string path, INode parent)
		{
			INode current = root;
			foreach (string part in path.Split(new char[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries))
			{
				current = URLNavigator.FindChild(current, part);
				if (current == null)
				{
					return null;
				}
			}
			return current;
		}

		protected override IReader CreateReader()
		{
			return new SARootNodeReader(this);
		}

		public void DeterminatedRead(DeterminatedReadDelegate childsSender)
		{
			Read();
			ObjectRef<bool> continue_ = new ObjectRef<bool>(true);
			foreach (INode child in Nodes)
			{
				childsSender(child as IDeterminatedNode, continue_);
				if (!continue_.Value)
				{
					break;
				}
			}
		}

		private class SARootNodeReader : BaseContainerNodeReader
		{
			public SARootNodeReader(SARootNode node)
				: base(node)
			{
			}

			/// <summary>
			/// A path on another drive ("d:\...") can't be checked from this system.
			/// </summary>
			protected override void ReadNodes()
			{
				SARootNode saRoot = (SARootNode)node;
				StorageNode hive = OpenNodeByPath(saRoot.storageNode, SystemHivePath, node) as StorageNode;
				if (hive == null)
				{
					return;
				}
				INodeCollection childs = new INodeCollection();
				foreach (IStreamValue stream in hive.Storage.GetStreamValues())
				{
					if (!stream.Name.StartsWith(DetectorPrefix))
					{
						continue;
					}
					DetectorsDataFound found = new DetectorsDataFound(stream.Name.Substring(DetectorPrefix.Length));
					foreach (string url in ((string)stream.Value).Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
					{
						ExistStatus status = ExistStatus.NotAvailable;
						if (url.IndexOf(':') < 0)
						{
							status = OpenNodeByPath(saRoot.storageNode, url, node) != null ? ExistStatus.Exist : ExistStatus.NotExist;
						}
						found.Data.Add(new DetectedData(url, status));
					}
					for (int i = 0; i < found.Data.Count; i++)
					{
						childs.Add(MainAdvancedSaDetectedNodeFactory.CreateAdvancedSaDetectedNode(node, found, found.Data[i], i));
					}
				}
				lock (node.Nodes)
				{
					node.Nodes.AddRange(childs);
				}
				node.OnAddedChilds(childs);
			}
		}
	}
}
