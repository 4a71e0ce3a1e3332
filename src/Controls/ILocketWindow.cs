/*
 * Contract for a window that reports its modality, busy flag, name, system type and lifecycle
 * state, and that can be opened, dismissed or moved to a given state.
 */
namespace LOCKet.Controls
{
  using LOCKet;

  public interface ILocketWindow
  {
    bool IsModel { get; set; }

    bool IsBusy { get; set; }

    string WindowName { get; set; }

    SysType SystemType { get; set; }

    LocketWindowState State { get; set; }

    void SetWindowState(LocketWindowState state);

    void Open();

    void Dismiss(bool isClose);
  }
}
