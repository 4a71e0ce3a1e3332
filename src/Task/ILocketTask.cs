/*
 * Contract for a task that is launched, stopped or cancelled with a TaskInfoStruc, receives
 * passcode-check and PV callbacks, and raises events carrying that struct.
 */
namespace LOCKet.Task
{
  using System;

  public interface ILocketTask
  {
    void LaunchTask(TaskInfoStruc taskArg);

    void StopTask(TaskInfoStruc taskArg);

    void CancelTask(TaskInfoStruc taskArg);

    void OnValidatedPasscode(bool isValid);

    void OnRetrievedPV(string pv);

    event Action<TaskInfoStruc> TaskCanceled;

    event Action<TaskInfoStruc> TaskStopped;
  }
}
