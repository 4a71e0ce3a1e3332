/*
 * Uses xUnit facts to check five behaviours. A task's pipe message must survive a JSON round trip.
 * Encrypted and plain file names must map onto each other, and a taken plain name must give way to
 * a fresh one. A failed overwrite must leave the existing file untouched. The task and event
 * managers must cope with duplicate registration and with construction on another thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using LOCKet;
using LOCKet.Event;
using LOCKet.Files;
using LOCKet.Task;
using Xunit;

namespace LOCKet.Tests
{
  /// <summary>
  /// What a task carries from the command line to the running instance, and the file names the
  /// encrypt and decrypt jobs derive.
  /// </summary>
  public class LocketTaskArgumentTests
  {
    [Fact]
    public void PipeMessageCarriesTheTaskToTheRunningInstance()
    {
      // The backslash path, the non-ASCII letters and the space check that paths come back from
      // JSON unchanged.
      List<string> files = new List<string> { @"C:\docs\report.docx", "/home/user/Übersicht 年报.xlsx" };
      Dictionary<string, object> sent = new Dictionary<string, object>();
      sent.Add(LocketConstant.LKT_PIPE_ACTION, LocketMsgType.LKT_ENCRYPT);
      sent.Add(LocketConstant.LKT_PIPE_FILEHASH, "ABCDEF0123");
      sent.Add(LocketConstant.LKT_PIPE, "callerPipe");
      sent.Add(LocketConstant.LKT_PIPE_FILES, files);

      // Serialising to a JSON string and parsing it back mirrors the trip across the pipe; the
      // file list returns as a string that Convert2List parses again.
      Dictionary<string, object> received = LocketString.Convert2Dictionary(LocketDictionary.MakeJsonString(sent));

      Assert.Equal(files, LocketString.Convert2List<string>(LocketDictionary.GetStringValue(received, LocketConstant.LKT_PIPE_FILES)));
      // The action comes back as an integer, so it is cast to the enum before comparing.
      Assert.Equal(LocketMsgType.LKT_ENCRYPT, (LocketMsgType)LocketDictionary.GetInt32Value(received, LocketConstant.LKT_PIPE_ACTION));
      Assert.Equal("ABCDEF0123", LocketDictionary.GetStringValue(received, LocketConstant.LKT_PIPE_FILEHASH));
      Assert.Equal("callerPipe", LocketDictionary.GetStringValue(received, LocketConstant.LKT_PIPE));
      // Input that is not JSON yields an empty dictionary rather than an exception.
      Assert.Empty(LocketString.Convert2Dictionary("not json"));
    }

    [Fact]
    public void ProgressCancelCanBeDisabledBeforeTheWindowListens()
    {
      // A null sender must not make DisableCancel throw on a freshly made view model.
      new ProgressViewModel().Cancel.DisableCancel(null, System.EventArgs.Empty);
    }

    [Fact]
    public void EncryptedAndDecryptedNamesFollowTheOriginalName()
    {
      string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
      Directory.CreateDirectory(folder);
      try {
        string plain = Path.Combine(folder, "report.docx");
        string lkt = LocketConstant.Convert2LktFile(plain);
        // Encrypting appends ".lkt" to the full name, so report.docx becomes report.docx.lkt.
        Assert.Equal(plain + ".lkt", lkt);
        Assert.Equal(plain, LocketFile.ReplaceLktExtension(lkt, "docx"));
        // A name like report.lkt, which lacks the original extension, still maps back to
        // report.docx.
        Assert.Equal(Path.Combine(folder, "report.docx"), LocketFile.ReplaceLktExtension(Path.Combine(folder, "report.lkt"), "docx"));
        Assert.Equal(plain, LocketFile.GetPlainFilePath(lkt, "docx"));

        // Once the plain name is taken, GetPlainFilePath returns a different name shaped
        // report(...).docx.
        File.WriteAllText(plain, "already here");
        string other = LocketFile.GetPlainFilePath(lkt, "docx");
        Assert.NotEqual(plain, other);
        Assert.StartsWith(Path.Combine(folder, "report("), other);
        Assert.EndsWith(").docx", other);
      } finally {
        Directory.Delete(folder, true);
      }
    }

    [Fact]
    public void OverwriteThatFailsKeepsTheEncryptedFile()
    {
      string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
      Directory.CreateDirectory(folder);
      try {
        string lkt = Path.Combine(folder, "report.docx.lkt");
        File.WriteAllText(lkt, "encrypted");
        // Copying from a missing source with overwrite set must report F_ERROR, and the existing
        // .lkt content must stay as written.
        Assert.Equal(FileActionStatusEnum.F_ERROR, LocketFile.SafeCopyFile(Path.Combine(folder, "gone.tmp"), lkt, true));
        Assert.Equal("encrypted", File.ReadAllText(lkt));
      } finally {
        Directory.Delete(folder, true);
      }
    }

    [Fact]
    public void OpenedFileTypeFollowsTheExtension()
    {
      FileTypeReference types = new FileTypeReference();
      // A name ending in .html.lkt is expected to map to DocType.TXT.
      Assert.Equal(DocType.TXT, types.GetDocType("page.html.lkt"));
    }

    [Fact]
    public void TaskManagerFindsARegisteredTaskAgain()
    {
      LocketTaskManager manager = new LocketTaskManager(null);
      manager.RegisterTask("task-1", new TaskInfoStruc { TaskId = "task-1" });
      // Assert.Throws requires exactly Exception, not a subclass, when the same id is registered
      // twice.
      Assert.Throws<Exception>(() => manager.RegisterTask("task-1", new TaskInfoStruc { TaskId = "task-1" }));
    }

    [Fact]
    public void SubscribingGoesOnWhileAnotherEventManagerIsMade()
    {
      LocketEventManager events = new LocketEventManager();
      Exception error = null;
      // This thread subscribes 200000 times while the main thread keeps constructing event
      // managers, so the two run at once; any exception is kept for the final assert.
      Thread subscriber = new Thread(() => {
        try {
          for (int i = 0; i < 200000; i++) events.SubscribeEvent("main", null);
        } catch (Exception e) {
          error = e;
        }
      });
      subscriber.Start();
      while (subscriber.IsAlive) new LocketEventManager();
      Assert.Null(error);
    }
  }
}
