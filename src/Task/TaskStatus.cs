/*
 * Task outcomes: success, failure, cancellation or finished, numbered 0 to 3.
 */
namespace LOCKet.Task
{
  public enum TaskStatus
  {
    TASK_SUCCESS,
    TASK_FAILED,
    TASK_CANCELED,
    TASK_FINISHED,
  }
}
