/*
 * Passcode actions: create, second passcode, enter, delete and update, numbered 0 to 4.
 */
namespace LOCKet
{
  public enum PasscodeOperation
  {
    PasscodeCreate,
    SecondPasscode,
    PasscodeEnter,
    PasscodeDelete,
    PasscodeUpdate,
  }
}
