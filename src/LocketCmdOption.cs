/*
 * Maps the command line onto one options object whose property setters do the work while the
 * parser assigns them. Each action option's setter records a letter and calls LocketActionResolve,
 * so LocketAction ends up naming whichever action setter ran last, or LKT_SETTING if none ran. The
 * files option splits its argument into raw and existing paths, and the pipe, hash and .lkt
 * options just store trimmed values. Callers read FileList, LocketAction, AppendLktExtension and
 * NeedSharePipe after parsing.
 */
using System;
using System.Collections.Generic;
using CommandLine;
using System.IO;
using System.IO.Pipes;
using System.Security.Principal;
using System.Reflection;



namespace LOCKet
{
  public class LocketCmdOption
  {
    // the filename ,store the raw filenames
    public string RawFiles;
    /// <summary>
    /// Holds only the pieces of the files argument that exist on disk as a file or a directory, in
    /// the order given.
    /// </summary>
    public List<string> FileList;
    /// <summary>
    /// Holds every '|'-separated piece of the files argument, whether or not it exists.
    /// </summary>
    public List<string> RawFileList;
    public LocketMsgType LocketAction;
    private string ActionType;
    private string m_pipeServerName;
    // file hash
    private string m_hash;
    public bool AppendLktExtension;
    // !!! NOTE IMPORTANT
    // NEVER specify shortName and longName to the same letter
    // otherwise, you are going to encounter wierd error.
    // for example, OptionPipe attrib with sName 'p' and lName 'Pieep'
    // but OptionEncrypt with a sName 'e', it will thews wierd error
    // System.Reflection.TargetInvocationException when execute command "LOCKet.exe e123"  
    public LocketCmdOption()
    {
      LocketAction = LocketMsgType.LKT_SETTING;
      FileList = new List<string>();
      RawFileList = new List<string>();
      m_pipeServerName = string.Empty;
      m_hash = string.Empty;
      RawFiles = string.Empty;     
      //1.4.3init
      AppendLktExtension = true;
    }  
    public bool NeedSharePipe()
    {
      // True only when a pipe option with a non-blank name was given, because the setter trims the
      // value.
      return m_pipeServerName.Length > 0;
    }
    [Option('f', "Files to be processed.", Required = true, HelpText = "Specify files to be encrypted, decrypted or opened")]
    public string OptionFiles
    {
      get
      {
        // The getter gives back the first existing path, not the raw text, so a caller that reads
        // OptionFiles sees only one file.
        if (FileList != null && FileList.Count > 0)
          return FileList[0];
        return string.Empty;
      }
      set
      {
        RawFiles = value.Trim();
        // For example, "a.doc|b.doc" where only a.doc exists puts both names in RawFileList and
        // only a.doc in FileList. The whole string is trimmed, but each piece is not.
        string[] cRawFiles = RawFiles.Split('|');
        foreach(string s in cRawFiles)
        {
          RawFileList.Add(s);
          if (File.Exists(s) || Directory.Exists(s))
          {
            FileList.Add(s);
          }
        }
      }
    }
    // the encrypt sub option
    [Option('e', "Encrypt", HelpText = "Specify to encrypt file.")]
    public string OptionEncrypt
    {
      get
      {
        return  "Encrypt";
      }
      set
      {
        ActionType = "e";
        // Each action setter ignores the value it is given; only the fact that the option was
        // assigned counts.
        LocketActionResolve();
      }
    }
    [Option('s', "Share", HelpText = "Securely share.")]
    public string OptionShare
    {
      get
      {
        return "Share";
      }
      set
      {
        ActionType = "s";
        LocketActionResolve();
      }
    }
    // the decrypt sub option
    [Option('d', "Decrypt")]
    public string OptionDecrypt
    {
      get
      {
        return "Decrypt";
      }
      set
      {
        ActionType = "d";
        LocketActionResolve();
      }
    }
    // the open sub command
    [Option('o', "Open")]
    public string OptionOpen
    {
      get
      {
        return "OpenLkt";
      }
      set
      {
        ActionType = "o";
        LocketActionResolve();
      }
    }     
    // authorize sub command
    [Option('a', "Authorize")]
    public string OptionAuthorize
    {
      get
      {
        return "Authorize";
      }
      set
      {
        ActionType = "a";
        LocketActionResolve();
      }
    }
    [Option('i', "Image")]
    public string OptionImage
    {
      get
      {
        return "Image";
      }
      set
      {
        ActionType = "i";
        LocketActionResolve();
      }
    }
    // specifies whether share the file between users
    // !!! Changed to pipe name instead of pipe switch.
    [Option('p', "Pipe", HelpText = "Specifies the pipe server name created in SDK to exchange data")]
    public string OptionPipe
    {
      get
      {
        return m_pipeServerName;
      }
      set
      {
        m_pipeServerName = value.Trim();
      }
    }
    // file hash
    [Option('h', "hash")]
    public string OptionHash
    {
        get
        {
            return m_hash;
        }
        set
        {
            m_hash = value.Trim();
        }
    }

    // whether append .lkt to the specified file 
    [Option('k', ".LKT", HelpText = "Specifies whether to append .LKT after encryption")]
    public string OptionAppendLkt
    {
      get
      {
        return ".lkt";
      }
      set
      {
        // Only the exact lowercase value "n", after trimming, turns appending off. Any other
        // value, such as "N" or "no", leaves AppendLktExtension true.
        if (value.Trim().Equals("n"))
        {
          //However at SDK,all is true;
          AppendLktExtension = false;
        }
      }
    }
    // other Methods
    private void LocketActionResolve()
    {
      if (ActionType.Equals("e", System.StringComparison.InvariantCultureIgnoreCase))
      {
        LocketAction = LocketMsgType.LKT_ENCRYPT;
      }
      else if (ActionType.Equals("d", System.StringComparison.InvariantCultureIgnoreCase))
      {
        LocketAction = LocketMsgType.LKT_DECRYPT;
      }
      else if (ActionType.Equals("o", System.StringComparison.InvariantCultureIgnoreCase))
      {
        LocketAction = LocketMsgType.LKT_OPEN_ENCRYPTED;
      }
      else if (ActionType.Equals("a", System.StringComparison.InvariantCultureIgnoreCase))
      {
        LocketAction = LocketMsgType.LKT_AUTHORIZE;
      }
      else if (ActionType.Equals("i", System.StringComparison.InvariantCultureIgnoreCase))
      {
        LocketAction = LocketMsgType.LKT_VIEW_IMAGE;
      }
      else if (ActionType.Equals("s", System.StringComparison.InvariantCultureIgnoreCase))
      {
        LocketAction = LocketMsgType.LKT_SHARE;
      }
      else
      {
        LocketAction = LocketMsgType.LKT_SETTING;
      }
    }
  }
}
