/*
 * Office conversion targets: OFF2PDF (0) or OFF2XPS (1).
 */
namespace LOCKet
{
  public enum OfficeConvertEnum
  {
    OFF2PDF,
    OFF2XPS,
  }
}
