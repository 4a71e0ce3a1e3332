using System;
using System.Security.Cryptography;
using System.Text;

namespace LOCKet
{
  public static class PasswordHash
  {
    // PBKDF2 (HMAC-SHA1) of the password with the UTF-8 bytes of salt; a key of
    // saltBytes bytes as upper-case hex.
    public static string CreateHash(string password, int saltBytes, int iterations, string salt)
    {
      using (Rfc2898DeriveBytes pbkdf2 = new Rfc2898DeriveBytes(password, Encoding.UTF8.GetBytes(salt), iterations))
      {
        return BitConverter.ToString(pbkdf2.GetBytes(saltBytes)).Replace("-", "");
      }
    }
  }
}
