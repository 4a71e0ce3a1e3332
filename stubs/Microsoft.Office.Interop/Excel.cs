// Stand-in for the Office interop assemblies (office.dll, Microsoft.Office.Interop.Word, .Excel and
// .PowerPoint). Office is a host program that is not rebuilt here, so this library has only the
// members LocketOffice calls. This file: Microsoft.Office.Interop.Excel. No Office exists, so
// creating the Application fails as COM does when Excel is not installed.
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
  public class Application
  {
    public Application()
    {
      throw new COMException("Class not registered: Microsoft Excel is not installed.", unchecked((int) 0x80040154));
    }

    public Workbooks Workbooks
    {
      get { throw new COMException("Microsoft Excel is not installed."); }
    }

    public void Quit()
    {
      throw new COMException("Microsoft Excel is not installed.");
    }
  }

  public interface Workbooks
  {
    Workbook Open(string Filename, object UpdateLinks = null, object ReadOnly = null);
  }

  public interface Workbook
  {
    void ExportAsFixedFormat(XlFixedFormatType Type, object Filename = null);

    void Close(object SaveChanges = null);
  }

  public enum XlFixedFormatType
  {
    xlTypePDF = 0,
    xlTypeXPS = 1,
  }
}
