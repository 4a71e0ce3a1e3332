// Stand-in for the Office interop assemblies (office.dll, Microsoft.Office.Interop.Word, .Excel and
// .PowerPoint). Office is a host program that is not rebuilt here, so this library has only the
// members LocketOffice calls. This file: Microsoft.Office.Core.
namespace Microsoft.Office.Core
{
  public enum MsoTriState
  {
    msoTrue = -1,
    msoFalse = 0,
  }
}
