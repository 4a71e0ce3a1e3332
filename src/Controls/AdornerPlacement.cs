/*
 * Two placement choices for an adorner: Inside (0) or Outside (1).
 */
namespace LOCKet.Controls
{
  public enum AdornerPlacement
  {
    Inside,
    Outside,
  }
}
