/*
 * Declares one method, UpdateTable, for views whose table can be refreshed on request.
 */
namespace CommanderControlLib.Views
{
  public interface ITableView
  {
    void UpdateTable();
  }
}
