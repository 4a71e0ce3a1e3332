/*
 * Each test gets its own random temp folder, which the constructor creates and Dispose deletes
 * with everything in it, and the test builds its files there. Encode calls the native EncodeFile
 * directly and hands back the file id, wrapped file key and hash that the native code writes into
 * StringBuilders. Decrypt runs the program's DecryptFile and returns an empty array when no output
 * file appears, and the tests read that as a failed decrypt.
 */
using System;
using System.IO;
using System.Text;
using LOCKet;
using LOCKet.Files;
using LOCKet.Task;
using Xunit;

namespace LOCKet.Tests
{
  /// <summary>
  /// The file and key jobs through the program's own crypto code and the native library.
  /// </summary>
  public class LocketCoreTests : IDisposable
  {
    private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

    public LocketCoreTests()
    {
      Directory.CreateDirectory(folder);
    }

    public void Dispose()
    {
      Directory.Delete(folder, true);
    }

    private string MakeFile(string name, byte[] content)
    {
      string path = Path.Combine(folder, name);
      File.WriteAllBytes(path, content);
      return path;
    }

    /// <summary>
    /// Encrypts a plain file for the public key as the encrypt job does and returns the .lkt path.
    /// </summary>
    private string Encode(string plainPath, string pk, out string fileId, out string fileKey, out string fileHash)
    {
      string lktPath = LocketConstant.Convert2LktFile(plainPath);
      // The key and paths go to native code as Encoding.Default bytes, each passed as a reference
      // to its first byte plus its byte count, so every one of these strings must be non-empty.
      byte[] pkBytes = Encoding.Default.GetBytes(pk);
      byte[] lktBytes = Encoding.Default.GetBytes(lktPath);
      byte[] plainBytes = Encoding.Default.GetBytes(plainPath);
      byte[] thumb = Encoding.Default.GetBytes(" ");
      // Capacities come from the LocketConstant lengths for the id, key and hash written back into
      // these builders.
      StringBuilder id = new StringBuilder((int)LocketConstant.LKT_HEADER_UUID_LENGTH);
      StringBuilder key = new StringBuilder((int)LocketConstant.LKT_ENCRYPT_KEY_LENGTH);
      StringBuilder hash = new StringBuilder((int)LocketConstant.LKT_FILE_HASH_LENGTH);
      ProgressInfo progress = default(ProgressInfo);
      LKT_ERROR result = LocketCoreApi.EncodeFile(ref pkBytes[0], pkBytes.Length, ref lktBytes[0], lktBytes.Length,
        ref plainBytes[0], plainBytes.Length, ref thumb[0], thumb.Length, id, key, hash, ref progress);
      Assert.Equal(LKT_ERROR.E_OK, result);
      fileId = id.ToString();
      fileKey = key.ToString();
      fileHash = hash.ToString();
      return lktPath;
    }

    private byte[] Decrypt(string lktPath, string fileKey, string rawPv)
    {
      string plainPath = Path.Combine(folder, Path.GetRandomFileName());
      LocketProgressTask.DecryptFile(new LocketFile { EncryptKey = fileKey }, lktPath, plainPath, rawPv);
      // A missing output file gives an empty array rather than an exception, so a failed decrypt
      // can be checked with Assert.Empty.
      return File.Exists(plainPath) ? File.ReadAllBytes(plainPath) : new byte[0];
    }

    [Fact]
    public void EncryptedFileDecryptsForItsOwner()
    {
      byte[] content = Encoding.UTF8.GetBytes("quarterly report\nline two");
      // pv comes back wrapped with the password. DecryptUserPrivateKey with the same password
      // gives the clear private key that Decrypt expects.
      LocketCryptor.GetRSAKeyPair("owner password", out string pk, out string pv);
      string lkt = Encode(MakeFile("report.txt", content), pk, out string id, out string key, out string hash);

      Assert.True(LocketFile.ValidateLocketFile(lkt, out string foundId));
      Assert.Equal(id, foundId);
      // The hash returned by the encoder must equal GetFileSHA1 of the whole .lkt file, with
      // letter case ignored.
      Assert.Equal(hash, LocketCryptor.GetFileSHA1(lkt), StringComparer.OrdinalIgnoreCase);
      Assert.Equal(content, Decrypt(lkt, key, LocketCryptor.DecryptUserPrivateKey(pv, "owner password")));
    }

    [Fact]
    public void RewrappedFileKeyDecryptsForTheContact()
    {
      byte[] content = Encoding.UTF8.GetBytes("shared plan");
      LocketCryptor.GetRSAKeyPair("owner", out string ownerPk, out string ownerPv);
      LocketCryptor.GetRSAKeyPair("contact", out string contactPk, out string contactPv);
      string lkt = Encode(MakeFile("plan.txt", content), ownerPk, out string id, out string key, out string hash);
      string contactClearPv = LocketCryptor.DecryptUserPrivateKey(contactPv, "contact");

      // This is the rewrap: the owner's clear private key unwraps the file key, then the contact's
      // public key wraps it again, and the .lkt file itself stays unchanged.
      string rawKey = LocketCryptor.RSADecryptFileKeyWithPrivateKey(key, LocketCryptor.DecryptUserPrivateKey(ownerPv, "owner"));
      string contactKey = LocketCryptor.RSAEncryptFilekeyWithPublicKey(rawKey, contactPk);

      Assert.Equal(content, Decrypt(lkt, contactKey, contactClearPv));
      // The original key, wrapped for the owner, must not open the file with the contact's private
      // key.
      Assert.Empty(Decrypt(lkt, key, contactClearPv));
    }

    [Fact]
    public void PrivateKeyRewrapNeedsTheSameSecret()
    {
      LocketCryptor.GetRSAKeyPair("password", out string pk, out string pv);
      string clearPv = LocketCryptor.DecryptUserPrivateKey(pv, "password");
      // The clear private key is wrapped again with a second secret, here a string in MAC-address
      // form, and only that same secret restores it.
      string deviceWrapped = LocketCryptor.EncryptUserPrivateKey(clearPv, "00:11:22:33:44:55");

      Assert.NotEmpty(clearPv);
      Assert.Equal(clearPv, LocketCryptor.DecryptUserPrivateKey(deviceWrapped, "00:11:22:33:44:55"));
      Assert.NotEqual(clearPv, LocketCryptor.DecryptUserPrivateKey(deviceWrapped, "123456"));
    }

    [Fact]
    public void ImageCarrierGivesTheIdOfItsAppendedFile()
    {
      LocketCryptor.GetRSAKeyPair("owner", out string pk, out string pv);
      string lkt = Encode(MakeFile("photo.dat", Encoding.UTF8.GetBytes("pixels")), pk, out string id, out string key, out string hash);
      // The eight PNG signature bytes followed by a chunk length of 13 form a short image prefix,
      // and the .lkt bytes are appended right after it.
      byte[] png = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 13 };
      byte[] lktBytes = File.ReadAllBytes(lkt);
      byte[] carrier = new byte[png.Length + lktBytes.Length];
      png.CopyTo(carrier, 0);
      lktBytes.CopyTo(carrier, png.Length);

      Assert.Equal(id, LocketFile.GetLocketFileID(MakeFile("photo.png", carrier)));
      // The bare prefix with nothing appended must give an empty id rather than throw.
      Assert.Equal(string.Empty, LocketFile.GetLocketFileID(MakeFile("plain.png", png)));
    }

    [Fact]
    public void ShareFieldsRoundTripThroughAes()
    {
      string key = "share field key";
      // The inputs are one single-character text and one over 300 characters long ending in
      // non-ASCII letters. Each decrypted value goes through ConvertHex2String before it is
      // compared with its input.
      foreach (string text in new[] { "a", new string('x', 300) + " \u00fcber" }) {
        string encrypted = LocketCryptor.AESEncrypt(text, key, LocketConstant.LKT_SHARE_FIELD_IV);
        Assert.NotEqual(text, encrypted);
        Assert.Equal(text, LocketCryptor.ConvertHex2String(LocketCryptor.AESDecrypt(encrypted, key, LocketConstant.LKT_SHARE_FIELD_IV)));
      }
    }
  }
}
