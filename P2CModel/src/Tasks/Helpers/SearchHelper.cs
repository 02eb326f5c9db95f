using System.Collections.Generic;
using cmn.Interfaces.CaseDB;

namespace P2CModel.Tasks.Helpers
{
	public static class SearchHelper
	{
		/// <summary>
		/// Every result that the search with this id keeps in the active case.
		/// </summary>
		public static List<SearchResultData> GetAllResults(int id)
		{
			List<SearchResultData> results = new List<SearchResultData>();
			Model.Model.MainModel.ActiveCase.Provider.GetTaskData(id, 0, int.MaxValue, delegate(object ob)
			{
				TaskData taskData = (TaskData)ob;
				SearchResultData data = SearchResultData.Deserialize(taskData.Data);
				data.Id = taskData.Id;
				results.Add(data);
			});
			return results;
		}
	}
}
