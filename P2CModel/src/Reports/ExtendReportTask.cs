using P2CModel.Tasks;

namespace P2CModel.Reports
{
	/// <summary>
	/// Writes a report in the TaskPool; the report is set up before the task is added.
	/// </summary>
	public class ExtendReportTask : BaseTask
	{
		private BaseReport report;

		public ExtendReportTask(ReportType reportType)
		{
			switch (reportType)
			{
				case ReportType.HTMLSearchResult:
					report = new HTMLSearchResultReport();
					break;
			}
		}

		public BaseReport Report
		{
			get { return report; }
		}

		protected override void Execute()
		{
			report.Generate();
		}
	}
}
