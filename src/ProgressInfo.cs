/*
 * Byte counters and a cancel flag in declared field order.
 */
using System.Runtime.InteropServices;

namespace LOCKet
{
  [StructLayout(LayoutKind.Sequential)]
  public struct ProgressInfo
  {
    public double TotalBytes;
    public long InproBytes;
    public int IsCanceled;
  }
}
