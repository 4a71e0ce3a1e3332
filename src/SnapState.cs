namespace LOCKet
{
  /// <summary>
  /// Display state of the viewer window.
  /// </summary>
  public enum SnapState
  {
    Normal,
  }
}
