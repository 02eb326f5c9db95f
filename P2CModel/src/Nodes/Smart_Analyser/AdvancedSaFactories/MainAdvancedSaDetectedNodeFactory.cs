/*
 * Picks a node factory for an Advanced SA detected item by its ExistStatus and hands node creation
 * to it, falling back to a cached base factory for statuses that have no registered factory.
 */
using System.Collections.Generic;
using P2CModel.NodesLogic;
using P2CModel.NativeWrappers;

namespace P2CModel.Nodes.Smart_Analyser.AdvancedSaFactories
{
	public sealed class MainAdvancedSaDetectedNodeFactory
	{
		private static Dictionary<ExistStatus, IAdvancedSaDetectedNodeFactory> detectedNodeFactoriesDic;

		/// <summary>
		/// Fills the map before any call, so the three registered statuses never fall through to
		/// the default factory.
		/// </summary>
		static MainAdvancedSaDetectedNodeFactory()
		{
			detectedNodeFactoriesDic = new Dictionary<ExistStatus, IAdvancedSaDetectedNodeFactory>();
			HookStatusesWithFactories();
		}

		public static AdvancedSaBaseDetectedNode CreateAdvancedSaDetectedNode(INode parent, DetectorsDataFound commonDataEntry, DetectedData dataEntry, int urlIndex)
		{
			lock (detectedNodeFactoriesDic)
			{
				IAdvancedSaDetectedNodeFactory advSaDetectedNodeFactory = null;
				// An unregistered status gets an AdvancedSaBaseDetectedNodeFactory that is cached
				// for later calls; the lock covers this insert and the creation call.
				if (!detectedNodeFactoriesDic.TryGetValue(dataEntry.ExistStatus, out advSaDetectedNodeFactory))
				{
					advSaDetectedNodeFactory = new AdvancedSaBaseDetectedNodeFactory();
					detectedNodeFactoriesDic.Add(dataEntry.ExistStatus, advSaDetectedNodeFactory);
				}

				return advSaDetectedNodeFactory.CreateAdvancedSaDetectedNode(parent, commonDataEntry, dataEntry, urlIndex);
			}
		}

		private static void HookStatusesWithFactories()
		{
			detectedNodeFactoriesDic.Add(ExistStatus.Exist, new AdvancedSaAvailableNodeFactory());
			detectedNodeFactoriesDic.Add(ExistStatus.NotAvailable, new AdvancedSaNotAvailableNodeFactory());
			// NotExist gets its own instance of the same factory type as NotAvailable.
			detectedNodeFactoriesDic.Add(ExistStatus.NotExist, new AdvancedSaNotAvailableNodeFactory());
		}
	}
}
