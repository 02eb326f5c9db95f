namespace P2CModel.Reports
{
	/// <summary>
	/// A report written to a file by an ExtendReportTask.
	/// </summary>
	public abstract class BaseReport
	{
		private string filePath;

		public string FilePath
		{
			get { return filePath; }
			set { filePath = value; }
		}

		public abstract void Generate();
	}
}
