namespace CommanderControlLib.Views
{
  /// <summary>
  /// Reports progress as a percentage in pers; the shown code sets no range check.
  /// </summary>
  public delegate void ProgressDelegate(int pers);
}
