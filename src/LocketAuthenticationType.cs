namespace LOCKet
{
  public enum LocketAuthenticationType
  {
    LKT_VIEW = 201, // 0x000000C9
    LKT_AUTH = 202, // 0x000000CA
    LKT_DECRYPT = 203, // 0x000000CB
    LKT_SHARE = 204, // 0x000000CC
  }
}
