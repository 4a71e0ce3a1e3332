/*
 * Keeps registry entries for the Locket.lkt file type and checks for an Office word processor. It
 * records the app version under Locket.lkt, lists Locket.lkt as an open-with choice for .jpg and
 * .jpeg, and reads Word's open command to find an installed Office. Values are read through
 * GetValue and written through SetValue. Each write happens only when the stored value is absent
 * or different, so repeated calls leave the registry unchanged.
 */
using System;
using Microsoft.Win32;
using System.IO;
using System.Text.RegularExpressions;
using LOCKet;

namespace LOCKet
{
    public class LocketRegistry
    {
        private void MakeLocketLKT()
        {
            string key = "Locket.lkt";
            string version = LocketString.LoadLktString("IDR_LOCKET_VERSION");

            string result = GetValue("HKCR", key, "Version");

            // GetValue returns an empty string for an absent key or value, and that differs from
            // the version, so the write still happens.
            if (result == null || !result.Equals(version))
            {
                SetValue(key, "Version", version);
            }
        }

        private void MakeJpgEditable()
        {
            string key = ".jpg\\OpenWithProgids";
            string result = GetValue("HKCR", key, "Locket.lkt");

            // The same pattern is applied to .jpeg below so that both extensions offer Locket.lkt.
            if (string.IsNullOrEmpty(result))
            {
                SetValue(key, "Locket.lkt", "Locket.lkt");
            }

            key = ".jpeg\\OpenWithProgids";
            result = GetValue("HKCR", key, "Locket.lkt");

            if (string.IsNullOrEmpty(result))
            {
                SetValue(key, "Locket.lkt", "Locket.lkt");
            }
        }

        public OfficeVersion GetInstalledOfficeVersion()
        {
            OfficeVersion result = OfficeVersion.NONE;
            string key = @"Word.Document.12\shell\Open\command";
            string value = GetValue("HKCR",key,"");

            if (!string.IsNullOrEmpty(value))
            {
                // Matches the first text between double quotes. For example, "C:\App\word.exe" /n
                // "%1" gives C:\App\word.exe, the executable path.
                Regex regex = new Regex("(?<=\")[^\"]*(?=\")");

                // If the command has no quoted part, Match.Value is empty and File.Exists is
                // false, so the result stays NONE.
                if (File.Exists(regex.Match(value).Value))
                    result = OfficeVersion.OFFICE_2007;
            }
            return result;
        }

        private string GetValue(string rootKey, string subKey, string regValue)
        {
            RegistryKey rkey = null;
            string objValue = string.Empty;

            // Root names are case-insensitive. An unrecognised root leaves rkey null, and the
            // method returns an empty string.
            string key = rootKey.ToUpper();
            switch (key)
            {
                case "HKLM":
                    rkey = Registry.LocalMachine.OpenSubKey(subKey, false);
                    break;
                case "HKCU":
                    rkey = Registry.CurrentUser.OpenSubKey(subKey, false);
                    break;
                case "HKCR":
                    rkey = Registry.ClassesRoot.OpenSubKey(subKey, false);
                    break;
                default:
                    break;
            }

            try
            {
                if (null != rkey)
                    objValue = rkey.GetValue(regValue).ToString();
            }
            catch { }
            if (null != rkey)
                rkey.Close();
            return objValue;
        }

        private void SetValue(string subKey, string regValue, string objValue)
        {
            RegistryKey rkey = null;

            // Writes always go under ClassesRoot, whatever root was used for the read.
            // CreateSubKey opens the key if it exists and creates it otherwise.
            rkey = Registry.ClassesRoot.CreateSubKey(subKey);
            try
            {
                rkey.SetValue(regValue, objValue);
            }
            finally
            {
                rkey.Close();
            }
        }
    }

}
