// Stand-in for the Office interop assemblies (office.dll, Microsoft.Office.Interop.Word, .Excel and
// .PowerPoint). Office is a host program that is not rebuilt here, so this library has only the
// members LocketOffice calls. This file: Microsoft.Office.Interop.Word. No Office exists, so
// creating the Application fails as COM does when Word is not installed.
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
  public class Application
  {
    public Application()
    {
      throw new COMException("Class not registered: Microsoft Word is not installed.", unchecked((int) 0x80040154));
    }

    public Documents Documents
    {
      get { throw new COMException("Microsoft Word is not installed."); }
    }

    public void Quit()
    {
      throw new COMException("Microsoft Word is not installed.");
    }
  }

  public interface Documents
  {
    Document Open(object FileName, object ConfirmConversions = null, object ReadOnly = null);
  }

  public interface Document
  {
    void ExportAsFixedFormat(string OutputFileName, WdExportFormat ExportFormat);

    void Close(object SaveChanges = null);
  }

  public enum WdExportFormat
  {
    wdExportFormatPDF = 17,
    wdExportFormatXPS = 18,
  }
}
