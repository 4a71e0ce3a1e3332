/*
 * Names the cloud disk kinds; DISK_V, with value 0, is the only one defined.
 */
namespace LOCKet
{
  public enum CloudDiskTypeEnum
  {
    DISK_V,
  }
}
