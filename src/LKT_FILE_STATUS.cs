/*
 * File status values: LKT_FILE_CLOSED is 0 and LKT_FILE_ATTRIBUATE is 1.
 */
namespace LOCKet
{
  public enum LKT_FILE_STATUS
  {
    LKT_FILE_CLOSED,
    LKT_FILE_ATTRIBUATE,
  }
}
