/*
 * Authentication request kinds with explicit codes 201 to 204 rather than 0-based values.
 */
namespace LOCKet
{
  public enum LocketAuthenticationType
  {
    LKT_VIEW = 201,
    LKT_AUTH = 202,
    LKT_DECRYPT = 203,
    LKT_SHARE = 204,
  }
}
