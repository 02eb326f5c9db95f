namespace CommanderControlLib.Controls.Search
{
	/// <summary>
	/// A page of search results: its number and the Id of the result it starts after.
	/// </summary>
	public class SearchResultsPage
	{
		private int prevLastResultId;
		private int pageNumber;

		public SearchResultsPage(int prevLastResultId, int pageNumber)
		{
			this.prevLastResultId = prevLastResultId;
			this.pageNumber = pageNumber;
		}

		public int PrevLastResultId
		{
			get { return prevLastResultId; }
		}

		public int PageNumber
		{
			get { return pageNumber; }
		}
	}
}
