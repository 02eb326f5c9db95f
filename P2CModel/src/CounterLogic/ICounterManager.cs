namespace P2CModel.CounterLogic
{
	/// <summary>
	/// Force computing of a node's counters.
	/// </summary>
	public interface ICounterManager
	{
		bool ForceComputingCompleted { get; }
		bool ForceComputingRunning { get; }
		void StartForceCompute();
		void StopForceCompute();
	}
}
