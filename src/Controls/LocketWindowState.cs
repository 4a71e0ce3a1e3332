/*
 * Lifecycle states a window can report: Active, Hidden or Closed, numbered 0 to 2.
 */
namespace LOCKet.Controls
{
  public enum LocketWindowState
  {
    Active,
    Hidden,
    Closed,
  }
}
