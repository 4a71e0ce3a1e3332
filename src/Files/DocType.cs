/*
 * Serializable document categories; NONE is 0, so a default-initialized DocType means no type.
 */
namespace LOCKet.Files
{
  using System;

  [Serializable]
  public enum DocType
  {
    NONE,
    PDF,
    IMAGE,
    DIMAGE,
    TXT,
    XML,
    OFFICE,
    AI,
    WORD,
    KEYNOTE,
    MUSIC,
    NUMBER,
    PAGE,
    PPT,
    PS,
    VIDEO,
    EXCEL,
  }
}
