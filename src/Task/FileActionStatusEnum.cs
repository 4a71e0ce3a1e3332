/*
 * Outcome of a file action: F_OK is 0 and the other two values mark errors.
 */
namespace LOCKet.Task
{
  public enum FileActionStatusEnum
  {
    F_OK,
    F_ERROR,
    F_CREATE_UNAUTHORIZE,
  }
}
