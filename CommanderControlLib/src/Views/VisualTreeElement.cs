namespace CommanderControlLib.Views
{
  /// <summary>
  /// Reports progress as a percentage in percent; no range is checked.
  /// </summary>
  public delegate void ProgressDelegate(int percent);
}
