using System;
using System.Collections.Generic;
using System.Text;
using cmn.Interfaces.CaseDB;
using P2CModel.NativeWrappers;
using P2CModel.NodesLogic;
using UtilsLib.Utills;

namespace P2CModel.Tasks.Storage
{
	/// <summary>
	/// Searches a keyword in every stream (value streams and file data) of the storages of the
	/// nodes of its SearchStarter and of all storages below them. ASCII letters match in either case. Each
	/// storage with hits becomes one SearchResultData kept with the case.
	/// </summary>
	public class SearchTask : BaseTask, ISearchProcessor
	{
		private const int BufferSize = 65536;

		private SearchStarter searchStarter;
		private CaseDBProvider provider;
		private byte[] key;
		private List<string> pathsToSearchIn = new List<string>();
		private int count;
		private int hitsCount;

		public event SearchResultDelegate SearchResultsAdded;
		public event SearchProcessorDelegate Restarted;
		public event SearchProcessorFlagDelegate StateChanged;
		/// <summary>
		/// Never raised: this search keeps no results limit.
		/// </summary>
		public event SearchProcessorDelegate ResumedOnResultsLimit;

		public SearchTask(SearchStarter searchStarter)
		{
			this.searchStarter = searchStarter;
			provider = Model.Model.MainModel.ActiveCase.Provider;
			key = Encoding.UTF8.GetBytes(searchStarter.Keyword);
			for (int i = 0; i < key.Length; i++)
			{
				key[i] = Fold(key[i]);
			}
			foreach (INode node in searchStarter.Nodes)
			{
				pathsToSearchIn.Add(node.URL);
			}
		}

		#region ISearchProcessor Members

		public int Count
		{
			get { return count; }
		}

		public int HitsCount
		{
			get { return hitsCount; }
		}

		public bool IsStarted
		{
			get { return TaskState != TaskState.Waiting; }
		}

		public bool IsFinished
		{
			get { return TaskStates.IsFinished(TaskState); }
		}

		public IList<string> PathsToSearchIn
		{
			get { return pathsToSearchIn; }
		}

		public SearchStarter SearchStarter
		{
			get { return searchStarter; }
		}

		public CaseDBProvider Provider
		{
			get { return provider; }
		}

		public void GetResults(int lastId, int count, TaskDataDelegate callback)
		{
			provider.GetTaskData(Id, lastId, count, callback);
		}

		#endregion

		protected override void Execute()
		{
			foreach (INode node in searchStarter.Nodes)
			{
				SearchNode(node);
			}
		}

		/// <summary>
		/// A storage node is searched through its storages; another node (the case, a mount
		/// point) through its children.
		/// </summary>
		private void SearchNode(INode node)
		{
			StorageNode storageNode = node as StorageNode;
			if (Stopping)
			{
				return;
			}
			if (storageNode != null)
			{
				using (StorageWrapper storage = storageNode.Storage.Clone())
				{
					WalkStorages(storage, storageNode.URL, new StorageVisitor(SearchStorage));
				}
				return;
			}
			node.Read();
			INodeCollection childs = new INodeCollection();
			lock (node.Nodes)
			{
				childs.AddRange(node.Nodes);
			}
			foreach (INode child in childs)
			{
				SearchNode(child);
			}
		}

		/// <summary>
		/// Restarted when the search starts running, StateChanged on each change; a failing handler
		/// is reported through the model.
		/// </summary>
		protected override void SetTaskState(TaskState state)
		{
			base.SetTaskState(state);
			try
			{
				SearchProcessorDelegate restarted = Restarted;
				if (state == TaskState.Running && restarted != null)
				{
					restarted(this);
				}
				SearchProcessorFlagDelegate stateChanged = StateChanged;
				if (stateChanged != null)
				{
					stateChanged(this, IsFinished);
				}
			}
			catch (Exception ex)
			{
				Model.Model.MainModel.OnProcessException(ex);
			}
		}

		private void SearchStorage(StorageWrapper storage, string url)
		{
			SearchResultData result = null;
			int hits = 0;
			foreach (string streamName in storage.GetStreamNames())
			{
				List<SearchPosition> positions;
				using (StreamWrapper stream = storage.OpenStream(streamName, false))
				{
					positions = FindHits(stream);
				}
				if (positions.Count == 0)
				{
					continue;
				}
				if (result == null)
				{
					result = new SearchResultData();
					result.Url = url;
					result.Path = storage.Path;
					result.Name = storage.Name;
					result.Type = storage.StorageType;
				}
				SubUrlData subUrl = new SubUrlData();
				subUrl.SubUrl = url;
				subUrl.StreamName = streamName;
				subUrl.Positions = positions;
				result.SubUrls.Add(subUrl);
				hits += positions.Count;
			}
			if (result == null || Stopping)
			{
				return;
			}
			result.Id = provider.AddTaskData(Id, Serializer<SearchResultData>.Serialize(result)).Id;
			hitsCount += hits;
			count++;
			SearchResultDelegate handler = SearchResultsAdded;
			if (handler != null)
			{
				handler(new List<SearchResultData>(new SearchResultData[] { result }));
			}
		}

		/// <summary>
		/// Reads the stream in blocks; the last bytes of a block are kept before the next one, so a
		/// hit across two blocks is found once.
		/// </summary>
		private List<SearchPosition> FindHits(StreamWrapper stream)
		{
			List<SearchPosition> positions = new List<SearchPosition>();
			byte[] buffer = new byte[BufferSize + key.Length];
			long offset = 0;
			int kept = 0;
			int read;
			while (!Stopping && (read = stream.Read(buffer, kept, BufferSize)) > 0)
			{
				int length = kept + read;
				for (int i = 0; i + key.Length <= length; i++)
				{
					if (Matches(buffer, i))
					{
						SearchPosition position = new SearchPosition();
						position.Position = offset + i;
						position.Length = key.Length;
						positions.Add(position);
					}
				}
				kept = Math.Min(key.Length - 1, length);
				Buffer.BlockCopy(buffer, length - kept, buffer, 0, kept);
				offset += length - kept;
			}
			return positions;
		}

		private bool Matches(byte[] buffer, int at)
		{
			for (int i = 0; i < key.Length; i++)
			{
				if (Fold(buffer[at + i]) != key[i])
				{
					return false;
				}
			}
			return true;
		}

		private static byte Fold(byte b)
		{
			return b >= (byte)'A' && b <= (byte)'Z' ? (byte)(b + 32) : b;
		}
	}
}
