/*
 * Checks LocketValidation's telephone, password and digits-only rules against accepted and
 * rejected samples.
 */
using LOCKet;
using Xunit;

namespace LOCKet.Tests
{
  /// <summary>
  /// The input rules that sign-up, sign-in, password change and adding a contact rest on.
  /// </summary>
  public class LocketValidationTests
  {
    [Fact]
    public void AccountInputRules()
    {
      Assert.True(LocketValidation.IsTelephone("13912345678"));
      Assert.True(LocketValidation.IsTelephone("+8618612345678"));
      Assert.False(LocketValidation.IsTelephone("1391234567"));
      // Ten digits fail, and so does an eleven-digit number starting with 12, while a +86 prefix
      // is accepted.
      Assert.False(LocketValidation.IsTelephone("12912345678"));

      Assert.True(LocketValidation.IsPasswordValid("secret123"));
      // Seven characters fail even with letters and digits mixed; letters alone or digits alone
      // fail too.
      Assert.False(LocketValidation.IsPasswordValid("abc1234"));
      Assert.False(LocketValidation.IsPasswordValid("onlyletters"));
      Assert.False(LocketValidation.IsPasswordValid("12345678"));

      // A leading zero still counts as numeric.
      Assert.True(LocketValidation.onlyNumeric("0123"));
      Assert.False(LocketValidation.onlyNumeric("12a"));
    }
  }
}
