namespace LOCKet
{
  /// <summary>
  /// Permission of a contact on a file. The values are AuthoTypeEnum codes, because
  /// LocketContact.Permission is sent to the server as the authorization type.
  /// </summary>
  public enum ContactPermission
  {
    LKT_CONTACT_PERMISSION_EXCEL = (int) AuthoTypeEnum.ReadOnly,
    LKT_CONTACT_PERMISSION_WATCHONLY = (int) AuthoTypeEnum.Full,
    LKT_CONTACT_PERMISSION_UNAUTHO = (int) AuthoTypeEnum.None,
  }
}
