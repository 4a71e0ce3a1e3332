/*
 * Runs argument arrays through CommandLine's Parser into a LocketCmdOption, then checks the
 * action, file list, hash and reply pipe it ends up with.
 */
using System.IO;
using CommandLine;
using LOCKet;
using Xunit;

namespace LOCKet.Tests
{
  public class LocketCmdOptionTests
  {
    [Fact]
    public void TaskCommandLineKeepsExistingFilesAndLastAction()
    {
      string existing = Path.GetTempFileName();
      string missing = existing + ".missing";
      try {
        LocketCmdOption options = new LocketCmdOption();
        // The -f value joins two paths with '|', and only the temp file exists, so FileList is
        // expected to hold just that one.
        bool parsed = new Parser().ParseArguments(new[] { "-f", existing + "|" + missing, "-e", "x" }, options);

        Assert.True(parsed);
        Assert.Equal(LocketMsgType.LKT_ENCRYPT, options.LocketAction);
        Assert.Equal(new[] { existing }, options.FileList);

        LocketCmdOption overridden = new LocketCmdOption();
        // When -e and then -d are both given, the action expected is decrypt, the later of the
        // two.
        new Parser().ParseArguments(new[] { "-f", existing, "-e", "1", "-d", "1" }, overridden);
        Assert.Equal(LocketMsgType.LKT_DECRYPT, overridden.LocketAction);
      } finally {
        File.Delete(existing);
      }
    }

    [Fact]
    public void HashTaskKeepsItsTrimmedHashAndReplyPipe()
    {
      LocketCmdOption options = new LocketCmdOption();
      // The spaces around the -h and -p values are expected to be trimmed, and the missing .lkt
      // file leaves FileList empty.
      new Parser().ParseArguments(new[] { "-f", "missing.lkt", "-a", "1", "-h", " 0A1B2C ", "-p", " sdkPipe " }, options);

      Assert.Equal(LocketMsgType.LKT_AUTHORIZE, options.LocketAction);
      Assert.Empty(options.FileList);
      Assert.Equal("0A1B2C", options.OptionHash);
      Assert.True(options.NeedSharePipe());
      Assert.Equal("sdkPipe", options.OptionPipe);
      Assert.False(new LocketCmdOption().NeedSharePipe());
    }
  }
}
