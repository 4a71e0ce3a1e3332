/*
 * Office version values; NONE is last (4), so a default 0 means OFFICE_2007, not NONE.
 */
namespace LOCKet
{
  public enum OfficeVersion
  {
    OFFICE_2007,
    OFFICE_2010,
    OFFICE_2013,
    OFFICE_365,
    NONE,
  }
}
