/*
 * Plain struct of four flags for a key's owner, init, active and lock state; all default to false.
 */
namespace LOCKet
{
  public struct KeyStatus
  {
    public bool IsOwner;
    public bool IsInited;
    public bool IsActived;
    public bool IsLocked;
  }
}
