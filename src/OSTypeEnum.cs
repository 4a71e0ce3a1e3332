/*
 * Operating system kinds, Android through OSX, numbered 0 to 3.
 */
namespace LOCKet
{
  public enum OSTypeEnum
  {
    Android,
    Windows,
    iPhone,
    OSX,
  }
}
