// Stand-in for the Office interop assemblies (office.dll, Microsoft.Office.Interop.Word, .Excel and
// .PowerPoint). Office is a host program that is not rebuilt here, so this library has only the
// members LocketOffice calls. This file: Microsoft.Office.Interop.PowerPoint. No Office exists, so
// creating the Application fails as COM does when PowerPoint is not installed.
using System.Runtime.InteropServices;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
  public class Application
  {
    public Application()
    {
      throw new COMException("Class not registered: Microsoft PowerPoint is not installed.", unchecked((int) 0x80040154));
    }

    public Presentations Presentations
    {
      get { throw new COMException("Microsoft PowerPoint is not installed."); }
    }

    public void Quit()
    {
      throw new COMException("Microsoft PowerPoint is not installed.");
    }
  }

  public interface Presentations
  {
    Presentation Open(string FileName, MsoTriState ReadOnly = MsoTriState.msoFalse, MsoTriState Untitled = MsoTriState.msoFalse, MsoTriState WithWindow = MsoTriState.msoTrue);
  }

  public interface Presentation
  {
    void ExportAsFixedFormat(string Path, PpFixedFormatType FixedFormatType);

    void Close();
  }

  public enum PpFixedFormatType
  {
    ppFixedFormatTypeXPS = 1,
    ppFixedFormatTypePDF = 2,
  }
}
