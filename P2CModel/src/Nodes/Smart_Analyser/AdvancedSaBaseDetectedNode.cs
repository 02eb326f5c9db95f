using P2CModel.NodesLogic;
using UtilsLib.PropertyUtils;

namespace P2CModel.Nodes.Smart_Analyser
{
	/// <summary>
	/// One path that a detector of the smart analyser names, with whether it is there.
	/// </summary>
	public class AdvancedSaBaseDetectedNode : BaseContainerNode
	{
		private DetectorsDataFound commonData;
		private DetectedData data;
		private int urlIndex;

		public AdvancedSaBaseDetectedNode(INode parent, DetectorsDataFound commonData, DetectedData data, int urlIndex)
			: base(parent)
		{
			this.commonData = commonData;
			this.data = data;
			this.urlIndex = urlIndex;
		}

		public override string Name
		{
			get { return string.Format("{0} {1}: {2}", commonData.DetectorName, urlIndex + 1, data.Url); }
		}

		public override string IconName
		{
			get { return "sa_detected"; }
		}

		public DetectedData Data
		{
			get { return data; }
		}

		public override PropertyBag PropertyBag
		{
			get
			{
				string category = resourceManager.GetHeader("Properties.Category.SmartAnalyser");
				PropertyBag bag = new PropertyBag();
				bag.Properties.Add(CreateReadOnlyProperty("Properties.SmartAnalyser.detector", category, commonData.DetectorName));
				bag.Properties.Add(CreateReadOnlyProperty("Properties.SmartAnalyser.path", category, data.Url));
				bag.Properties.Add(CreateReadOnlyProperty("Properties.SmartAnalyser.status", category,
					resourceManager.GetHeader("Properties.SmartAnalyser.status_" + data.ExistStatus)));
				return bag;
			}
		}

		protected override IReader CreateReader()
		{
			return new LeafNodeReader(this);
		}
	}

	/// <summary>
	/// A detected path that is on the system.
	/// </summary>
	public class AdvancedSaAvailableNode : AdvancedSaBaseDetectedNode
	{
		public AdvancedSaAvailableNode(INode parent, DetectorsDataFound commonData, DetectedData data, int urlIndex)
			: base(parent, commonData, data, urlIndex)
		{
		}

		public override string IconName
		{
			get { return "sa_available"; }
		}
	}

	/// <summary>
	/// A detected path that is not on the system, or can't be reached from it.
	/// </summary>
	public class AdvancedSaNotAvailableNode : AdvancedSaBaseDetectedNode
	{
		public AdvancedSaNotAvailableNode(INode parent, DetectorsDataFound commonData, DetectedData data, int urlIndex)
			: base(parent, commonData, data, urlIndex)
		{
		}

		public override string IconName
		{
			get { return "sa_not_available"; }
		}
	}
}
