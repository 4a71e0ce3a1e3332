namespace LOCKet
{
  public enum AccountServiceType
  {
    Internal,
    Standard,
    ZENZET = 3,
    LIFETIME = 4,
  }
}
