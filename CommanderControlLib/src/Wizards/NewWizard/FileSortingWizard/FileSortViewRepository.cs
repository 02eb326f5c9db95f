namespace CommanderControlLib.Wizards.NewWizard.FileSortingWizard
{
  /// <summary>
  /// Raised when the deep-enumeration option is switched; deepEnumerate carries the new setting.
  /// </summary>
  public interface IDeepEnumerateChangeNotifier
  {
    event OptionChanged DeepEnumerateChanged;
  }
  public delegate void OptionChanged(bool deepEnumerate);
}
