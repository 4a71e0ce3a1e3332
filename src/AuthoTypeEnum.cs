/*
 * A serializable set of four authorization levels, numbered 0 to 3 in declaration order.
 */
namespace LOCKet
{
  using System;

  [Serializable]
  public enum AuthoTypeEnum
  {
    ReadOnly,
    Full,
    ReadOnce,
    None,
  }
}
