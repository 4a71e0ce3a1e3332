/*
 * Callback contract for sign-in, sign-out, kick-out, authentication, initialization, share and
 * cloud-disk binding events, passing a device name, file id or share item where one applies.
 */
namespace LOCKet.Event
{
  using LOCKet.Model;

  public interface ILocketEvent
  {
    void OnSignedIn();

    void OnSignedOut();

    void OnKickOut();

    void OnDistanceSignedIn(string device);

    void OnPassAuthentication(string fileid);

    void OnInitializeCompleted();

    void OnReceivedShareFile(LocketShareEvent shareItem);

    void OnBindedCloudDisk();

    void OnRemovedCloudDisk();
  }
}
