/*
 * Three interchangeable factories, each building one kind of detected-path node from the same
 * arguments, so a caller chooses base, available or not-available nodes by choosing the factory.
 * Each returns its node typed as AdvancedSaBaseDetectedNode and passes the arguments through
 * unchanged.
 */
using P2CModel.NodesLogic;

namespace P2CModel.Nodes.Smart_Analyser.AdvancedSaFactories
{
	/// <summary>
	/// Every implementation shown returns a new node on each call, with the given parent, entries
	/// and index.
	/// </summary>
	public interface IAdvancedSaDetectedNodeFactory
	{
		AdvancedSaBaseDetectedNode CreateAdvancedSaDetectedNode(INode parent, DetectorsDataFound commonDataEntry, DetectedData dataEntry, int urlIndex);
	}

	public class AdvancedSaBaseDetectedNodeFactory : IAdvancedSaDetectedNodeFactory
	{
		public AdvancedSaBaseDetectedNode CreateAdvancedSaDetectedNode(INode parent, DetectorsDataFound commonDataEntry, DetectedData dataEntry, int urlIndex)
		{
			return new AdvancedSaBaseDetectedNode(parent, commonDataEntry, dataEntry, urlIndex);
		}
	}

	public class AdvancedSaAvailableNodeFactory : IAdvancedSaDetectedNodeFactory
	{
		public AdvancedSaBaseDetectedNode CreateAdvancedSaDetectedNode(INode parent, DetectorsDataFound commonDataEntry, DetectedData dataEntry, int urlIndex)
		{
			return new AdvancedSaAvailableNode(parent, commonDataEntry, dataEntry, urlIndex);
		}
	}

	public class AdvancedSaNotAvailableNodeFactory : IAdvancedSaDetectedNodeFactory
	{
		public AdvancedSaBaseDetectedNode CreateAdvancedSaDetectedNode(INode parent, DetectorsDataFound commonDataEntry, DetectedData dataEntry, int urlIndex)
		{
			return new AdvancedSaNotAvailableNode(parent, commonDataEntry, dataEntry, urlIndex);
		}
	}
}
