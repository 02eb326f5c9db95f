namespace P2CModel.Reports
{
	/// <summary>
	/// The reports that an ExtendReportTask writes.
	/// </summary>
	public enum ReportType
	{
		HTMLSearchResult
	}
}
