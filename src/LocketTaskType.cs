/*
 * Task kinds for encrypt, decrypt and authorize, numbered 0 to 2.
 */
namespace LOCKet
{
  public enum LocketTaskType
  {
    LKT_ENCRYPT,
    LKT_DECRYPT,
    LKT_AUTHORIZE,
  }
}
