namespace P2CModel.Nodes.Smart_Analyser
{
	/// <summary>
	/// One path that a detector names, and whether it is there.
	/// </summary>
	public class DetectedData
	{
		private string url;
		private ExistStatus existStatus;

		public DetectedData(string url, ExistStatus existStatus)
		{
			this.url = url;
			this.existStatus = existStatus;
		}

		public string Url
		{
			get { return url; }
		}

		public ExistStatus ExistStatus
		{
			get { return existStatus; }
		}
	}
}
