/*
 * An ICommand that also exposes two EventHandler events, Executing and Executed.
 */
namespace LOCKet
{
  using System;
  using System.Windows.Input;

  public interface IRelayCommand : ICommand
  {
    event EventHandler Executed;

    event EventHandler Executing;
  }
}
