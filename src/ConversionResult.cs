/*
 * Outcome codes for converting a file; OK is 0 and every other member names a failure point.
 */
namespace LOCKet
{
  public enum ConversionResult
  {
    OK,
    InvalidFilePath,
    InvalidFileExtension,
    UnexpectedError,
    ErrorUnableToInitializeOfficeApp,
    ErrorUnableToOpenOfficeFile,
    ErrorUnableToAccessOfficeInterop,
    ErrorUnableToExportToXps,
  }
}
