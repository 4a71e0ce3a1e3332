namespace LOCKet
{
  /// <summary>
  /// How LocketPdf2BitmapModel converts PDF pages to WPF: AlwaysWithoutCompression turns each
  /// page into images.
  /// </summary>
  public enum ConvertToWpf
  {
    AlwaysWithoutCompression,
  }
}
