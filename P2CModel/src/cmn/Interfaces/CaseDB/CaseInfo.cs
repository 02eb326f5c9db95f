namespace cmn.Interfaces.CaseDB
{
	/// <summary>
	/// Who examines the case; hash descriptions and reports name the investigator.
	/// </summary>
	public class CaseInfo
	{
		public string InvestigatorName = "";
	}
}
