/*
 * Three indicator colours, Red, White and Gray, numbered 0 to 2.
 */
namespace LOCKet.Controls
{
  public enum IndicatorColor
  {
    Red,
    White,
    Gray,
  }
}
