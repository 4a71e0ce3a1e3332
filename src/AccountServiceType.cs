/*
 * Names the account service kinds; Internal is 0 and Standard 1, then values jump to 3 and 4.
 */
namespace LOCKet
{
  public enum AccountServiceType
  {
    Internal,
    Standard,
    /// <summary>
    /// The explicit 3 leaves 2 unused, since Standard takes 1 implicitly.
    /// </summary>
    MINELIN = 3,
    LIFETIME = 4,
  }
}
