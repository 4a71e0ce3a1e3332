/*
 * Declares an empty struct with sequential field layout for native interop.
 */
using System.Runtime.InteropServices;

namespace LOCKet
{
  [StructLayout(LayoutKind.Sequential)]
  public struct CnfgInfo
  {
  }
}
