namespace LOCKet
{
  /// <summary>
  /// Permission choices of the desktop client; the values are AuthoTypeEnum codes.
  /// </summary>
  public enum DesktopPermissionType
  {
    LKT_DESKTOP_PERMISSION_ALL = (int) AuthoTypeEnum.Full,
    LKT_DESKTOP_PERMISSION_WATCH = (int) AuthoTypeEnum.ReadOnly,
  }
}
