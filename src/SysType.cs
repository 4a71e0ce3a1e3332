/*
 * Windows versions from XP to 8, numbered 0 to 3 in release order.
 */
namespace LOCKet
{
  public enum SysType
  {
    WindowsXP,
    WindowsVista,
    Windows7,
    Windows8,
  }
}
