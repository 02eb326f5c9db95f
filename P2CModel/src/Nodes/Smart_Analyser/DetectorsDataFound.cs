using System.Collections.Generic;

namespace P2CModel.Nodes.Smart_Analyser
{
	/// <summary>
	/// What one detector found on a system: its name and the paths it names.
	/// </summary>
	public class DetectorsDataFound
	{
		private string detectorName;
		private List<DetectedData> data = new List<DetectedData>();

		public DetectorsDataFound(string detectorName)
		{
			this.detectorName = detectorName;
		}

		public string DetectorName
		{
			get { return detectorName; }
		}

		public List<DetectedData> Data
		{
			get { return data; }
		}
	}
}
