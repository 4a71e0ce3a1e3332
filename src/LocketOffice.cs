/*
 * Converts a Word, Excel or PowerPoint file to XPS (or PDF) through the Office interop: it starts
 * the matching Office program, opens the file read-only, exports it with ExportAsFixedFormat, then
 * closes the file without saving and quits the program. Each failing step gives its own
 * ConversionResult with the exception, instead of throwing.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using LOCKet.Files;
using Microsoft.Office.Core;
using Excel = Microsoft.Office.Interop.Excel;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;
using Word = Microsoft.Office.Interop.Word;

namespace LOCKet
{
    /// <summary>
    /// Holds no state: each call starts, uses and quits its own Office program, so nothing carries
    /// over between conversions.
    /// </summary>
    public class LocketOffice
    {
        /// <summary>
        /// Converts sourcePath to targetPath; the Office program is chosen by the file extension.
        /// </summary>
        public OfficeConversionResult Convert(string sourcePath, string targetPath, OfficeConvertEnum convertType)
        {
            // The target path is only checked for being non-empty; a bad target shows up later as
            // an export failure.
            if (string.IsNullOrEmpty(sourcePath) || string.IsNullOrEmpty(targetPath) || !File.Exists(sourcePath))
                return new OfficeConversionResult(ConversionResult.InvalidFilePath);

            try
            {
                // The kind comes from the shared file-type lookup; any kind other than Word, Excel
                // or PowerPoint returns InvalidFileExtension without starting Office.
                switch (LocketDataCenter.Instance.FileTypeInfo.GetDetailOfficeType(sourcePath))
                {
                    case DocType.WORD:
                        return ConvertFromWord(sourcePath, targetPath, convertType);
                    case DocType.EXCEL:
                        return ConvertFromExcel(sourcePath, targetPath, convertType);
                    case DocType.PPT:
                        return ConvertFromPowerPoint(sourcePath, targetPath, convertType);
                    default:
                        return new OfficeConversionResult(ConversionResult.InvalidFileExtension);
                }
            }
            catch (COMException exc)
            {
                // Each converter catches failures in its own steps, so these handlers see failures
                // from outside those steps, such as the type lookup above.
                return new OfficeConversionResult(ConversionResult.ErrorUnableToAccessOfficeInterop, exc.Message, exc);
            }
            catch (Exception exc)
            {
                return new OfficeConversionResult(ConversionResult.UnexpectedError, exc.Message, exc);
            }
        }

        private OfficeConversionResult ConvertFromWord(string sourcePath, string targetPath, OfficeConvertEnum convertType)
        {
            // Both start null so the finally releases only the objects that were actually created,
            // whichever step returned.
            Word.Application wordApplication = null;
            Word.Document wordDocument = null;
            try
            {
                try
                {
                    // Constructing the interop Application object launches a Word process; the
                    // finally quits it on every later path.
                    wordApplication = new Word.Application();
                }
                catch (Exception exc)
                {
                    // Unlike the other failures, this result carries the program name instead of
                    // the exception message.
                    return new OfficeConversionResult(ConversionResult.ErrorUnableToInitializeOfficeApp, "Word", exc);
                }

                try
                {
                    // Opened read-only and closed without saving below, so the source file is left
                    // as it was.
                    wordDocument = wordApplication.Documents.Open(sourcePath, ReadOnly: true);
                }
                catch (Exception exc)
                {
                    return new OfficeConversionResult(ConversionResult.ErrorUnableToOpenOfficeFile, exc.Message, exc);
                }

                try
                {
                    // OFF2PDF selects PDF; every other convertType value exports XPS.
                    wordDocument.ExportAsFixedFormat(targetPath, OfficeConvertEnum.OFF2PDF == convertType ? Word.WdExportFormat.wdExportFormatPDF : Word.WdExportFormat.wdExportFormatXPS);
                }
                catch (Exception exc)
                {
                    // The same result code is returned when a PDF export fails.
                    return new OfficeConversionResult(ConversionResult.ErrorUnableToExportToXps, exc.Message, exc);
                }

                // The finally runs after this value is built, so closing Office cannot change it.
                return new OfficeConversionResult(ConversionResult.OK);
            }
            finally
            {
                // Document first, then application: the reverse of creation order.
                if (null != wordDocument)
                    Release(wordDocument, () => wordDocument.Close(false));
                if (null != wordApplication)
                    Release(wordApplication, () => wordApplication.Quit());
            }
        }

        /// <summary>
        /// Same steps and release order as ConvertFromWord; only the interop calls differ.
        /// </summary>
        private OfficeConversionResult ConvertFromExcel(string sourcePath, string targetPath, OfficeConvertEnum convertType)
        {
            Excel.Application excelApplication = null;
            Excel.Workbook excelWorkbook = null;
            try
            {
                try
                {
                    excelApplication = new Excel.Application();
                }
                catch (Exception exc)
                {
                    return new OfficeConversionResult(ConversionResult.ErrorUnableToInitializeOfficeApp, "Excel", exc);
                }

                try
                {
                    // The named ReadOnly argument leaves every other Open parameter at its
                    // default.
                    excelWorkbook = excelApplication.Workbooks.Open(sourcePath, ReadOnly: true);
                }
                catch (Exception exc)
                {
                    return new OfficeConversionResult(ConversionResult.ErrorUnableToOpenOfficeFile, exc.Message, exc);
                }

                try
                {
                    // Excel takes the format first and the path second, the reverse of the Word
                    // and PowerPoint calls.
                    excelWorkbook.ExportAsFixedFormat(OfficeConvertEnum.OFF2PDF == convertType ? Excel.XlFixedFormatType.xlTypePDF : Excel.XlFixedFormatType.xlTypeXPS, targetPath);
                }
                catch (Exception exc)
                {
                    return new OfficeConversionResult(ConversionResult.ErrorUnableToExportToXps, exc.Message, exc);
                }

                return new OfficeConversionResult(ConversionResult.OK);
            }
            finally
            {
                if (null != excelWorkbook)
                    Release(excelWorkbook, () => excelWorkbook.Close(false));
                if (null != excelApplication)
                    Release(excelApplication, () => excelApplication.Quit());
            }
        }

        /// <summary>
        /// Follows the same three steps as ConvertFromWord, with MsoTriState flags instead of named
        /// arguments on Open.
        /// </summary>
        private OfficeConversionResult ConvertFromPowerPoint(string sourcePath, string targetPath, OfficeConvertEnum convertType)
        {
            PowerPoint.Application pptApplication = null;
            PowerPoint.Presentation pptPresentation = null;
            try
            {
                try
                {
                    pptApplication = new PowerPoint.Application();
                }
                catch (Exception exc)
                {
                    return new OfficeConversionResult(ConversionResult.ErrorUnableToInitializeOfficeApp, "PowerPoint", exc);
                }

                try
                {
                    // read-only, not untitled, without a window
                    pptPresentation = pptApplication.Presentations.Open(sourcePath, MsoTriState.msoTrue, MsoTriState.msoFalse, MsoTriState.msoFalse);
                }
                catch (Exception exc)
                {
                    return new OfficeConversionResult(ConversionResult.ErrorUnableToOpenOfficeFile, exc.Message, exc);
                }

                try
                {
                    // Same mapping as Word: OFF2PDF gives PDF, anything else gives XPS.
                    pptPresentation.ExportAsFixedFormat(targetPath, OfficeConvertEnum.OFF2PDF == convertType ? PowerPoint.PpFixedFormatType.ppFixedFormatTypePDF : PowerPoint.PpFixedFormatType.ppFixedFormatTypeXPS);
                }
                catch (Exception exc)
                {
                    return new OfficeConversionResult(ConversionResult.ErrorUnableToExportToXps, exc.Message, exc);
                }

                return new OfficeConversionResult(ConversionResult.OK);
            }
            finally
            {
                if (null != pptPresentation)
                    Release(pptPresentation, () => pptPresentation.Close());
                if (null != pptApplication)
                    Release(pptApplication, () => pptApplication.Quit());
            }
        }

        /// <summary>
        /// Closes or quits an Office object and releases its COM reference, so the Office process
        /// can end. A failure here must not replace the conversion result, so it is ignored.
        /// </summary>
        private static void Release(object officeObject, Action close)
        {
            try
            {
                // An exception from Close or Quit is swallowed here, so it cannot escape the
                // finally blocks and replace the result being returned.
                close();
            }
            catch
            {
            }
            // FinalReleaseComObject sets the wrapper's reference count to zero, so the object must
            // not be touched after this; the check skips objects that are not COM wrappers.
            if (Marshal.IsComObject(officeObject))
                Marshal.FinalReleaseComObject(officeObject);
        }
    }
}
