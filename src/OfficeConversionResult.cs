/*
 * Holds the outcome of an Office conversion: a status, a message and an optional exception. The
 * constructors chain, each adding one field to the previous one, so any field not passed keeps the
 * parameterless defaults.
 */
using System;
using Microsoft.Office.Core;
using Excel = Microsoft.Office.Interop.Excel;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;
using Word = Microsoft.Office.Interop.Word;

namespace LOCKet
{
    public class OfficeConversionResult
    {
        public ConversionResult Result { get; set; }
        public string ResultText { get; set; }
        public Exception ResultError { get; set; }

        public OfficeConversionResult()
        {
            // UnexpectedError is the default, so a result whose status is never set carries that
            // status rather than any other.
            Result = ConversionResult.UnexpectedError;
            ResultText = string.Empty;
        }

        public OfficeConversionResult(ConversionResult result)
            : this()
        {
            Result = result;
        }

        public OfficeConversionResult(ConversionResult result, string resultText)
            : this(result)
        {
            this.ResultText = resultText;
        }

        public OfficeConversionResult(ConversionResult result, string resultText, Exception exc)
            : this(result, resultText)
        {
            this.ResultError = exc;
        }
    }
}
