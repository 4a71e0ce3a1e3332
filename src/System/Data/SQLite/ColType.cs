/*
 * Column data kinds Text, DateTime, Integer, Decimal and BLOB, numbered 0 to 4, declared in the
 * System.Data.SQLite namespace.
 */
namespace System.Data.SQLite
{
  using System;

  public enum ColType
  {
    Text,
    DateTime,
    Integer,
    Decimal,
    BLOB,
  }
}
