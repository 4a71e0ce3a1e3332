/*
 * Internal processing modes; Normal, with value 0, is the only one.
 */
namespace LOCKet.Internal
{
  internal enum ProcessingMode
  {
    Normal,
  }
}
