using System.Collections.Generic;
using cmn.Interfaces.CaseDB;

namespace P2CModel.Tasks
{
	/// <summary>
	/// Receives results as they are found; the receiver may clear the list.
	/// </summary>
	public delegate void SearchResultDelegate(List<SearchResultData> addedResults);
	public delegate void SearchProcessorDelegate(ISearchProcessor searchProcessor);
	public delegate void SearchProcessorFlagDelegate(ISearchProcessor searchProcessor, bool finished);

	/// <summary>
	/// A search whose results are kept with the case and read back page by page.
	/// </summary>
	public interface ISearchProcessor
	{
		event SearchResultDelegate SearchResultsAdded;
		/// <summary>
		/// The search started anew: results shown so far are dropped.
		/// </summary>
		event SearchProcessorDelegate Restarted;
		event SearchProcessorFlagDelegate StateChanged;
		event SearchProcessorDelegate ResumedOnResultsLimit;

		int Id { get; }
		/// <summary>
		/// The number of results.
		/// </summary>
		int Count { get; }
		/// <summary>
		/// The number of hits in all results.
		/// </summary>
		int HitsCount { get; }
		bool IsStarted { get; }
		bool IsFinished { get; }
		/// <summary>
		/// The URLs of the nodes searched.
		/// </summary>
		IList<string> PathsToSearchIn { get; }
		SearchStarter SearchStarter { get; }
		CaseDBProvider Provider { get; }

		/// <summary>
		/// Hands the callback the TaskData of at most count results after lastId, in id order.
		/// </summary>
		void GetResults(int lastId, int count, TaskDataDelegate callback);
	}
}
