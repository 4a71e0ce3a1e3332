/*
 * Loads an INI-style settings file into a section-to-field map and keeps the map and the file in
 * step. The constructor resolves the path first, which creates the data directory and a default
 * file if needed. It then fills the fallback table and parses the file, so every later lookup
 * works from memory. Lookups of a missing field in an existing section take a fallback value and
 * write it back. Every update rewrites the whole file under a writer lock.
 */
using RestSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace LOCKet.Files
{
    public class LocketCnfgIniReader
    {        
        /// <summary>
        /// The lock belongs to this instance, so it orders reads and writes made through this
        /// reader only. Timeouts of 1000 * 60 * 24 are 1,440,000 ms, which is 24 minutes.
        /// </summary>
        private ReaderWriterLock rwl;
        private string CnfgAbsPath
        {
            get;
            set;
        }
        private Dictionary<string, Dictionary<string, string>> CnfgPairs
        {
            get;
            set;
        }
        /// <summary>
        /// Values used when a field is missing from a section that does exist. It covers only
        /// account, autosign, tutorial, server and bbs.
        /// </summary>
        private Dictionary<string, object> AutoRecoverDictionary
        {
            get;
            set;
        }

        public LocketCnfgIniReader()
        {
            CnfgAbsPath = GetLktCnfgIniAbsPath(); 
            CnfgPairs = new Dictionary<string, Dictionary<string, string>>();
            AutoRecoverDictionary = new Dictionary<string, object>() { };
            rwl = new ReaderWriterLock();
            InitAutoRecoverDictionary();
            ReadFromFile();
        }
        private void InitAutoRecoverDictionary()
        {
            AutoRecoverDictionary.Add("account", string.Empty);
            AutoRecoverDictionary.Add("autosign", "true");
            AutoRecoverDictionary.Add("tutorial", "true");
            AutoRecoverDictionary.Add("server", LocketString.LoadLktString("IDR_LOCKET_SERVER"));
            AutoRecoverDictionary.Add("bbs", LocketString.LoadLktString("IDR_LOCKET_SERVER"));
        }

        private string GetLktCnfgIniAbsPath()
        {
            string LktDataDir;
            //G01-830
            LktDataDir = LocketCacheManager.GetLktDataDirectory();

            if (!Directory.Exists(LktDataDir))
            {
                Directory.CreateDirectory(LktDataDir);
            }
            string cnfgFile = Path.Combine(LktDataDir, "LocketCnfg.ini");

            // An existing file is never overwritten here. A new one gets a single LKTSETTINGS
            // section with default values.
            if (!File.Exists(cnfgFile))
            {
                StreamWriter initer = new StreamWriter(cnfgFile);
                initer.WriteLine("[LKTSETTINGS]");
                initer.WriteLine("version=" + LocketString.LoadLktString("IDR_LOCKET_VERSION"));
                initer.WriteLine("account=");
                initer.WriteLine("prompt=true");
                initer.WriteLine("culture=zh-CN");
                initer.WriteLine("autosign=true");
                initer.WriteLine("tutorial=true");
                initer.WriteLine("server=" + LocketString.LoadLktString("IDR_LOCKET_SERVER"));
                initer.Close();
            }
            return cnfgFile;
        }

        private void ReadFromFile()
        {
            rwl.AcquireReaderLock(1000 * 60 * 24);
            StreamReader sr = null;
            sr = new StreamReader(CnfgAbsPath);
            string line = string.Empty;
            string section = string.Empty;
            string field = string.Empty;
            string val = string.Empty;
            Dictionary<string, string> SectionPair = null;
            while (sr.Peek() >= 0)
            {
                line = sr.ReadLine();
                //Comments are also ignored.
                if (line.Trim() == string.Empty || line.Trim().StartsWith("//")) { }
                else if (line.StartsWith("["))
                {
                    SectionPair = new Dictionary<string, string>();
                    // Takes the text between the first and last characters, so "[LKTSETTINGS]"
                    // gives "LKTSETTINGS". Dictionary.Add throws if the same section name appears
                    // twice.
                    section = line.Substring(1, line.Length - 2);
                    CnfgPairs.Add(section, SectionPair);
                }
                else
                {
                    // Splits at the first '=' only, so "server=a=b" gives field "server" and value
                    // "a=b". A repeated field in one section makes Add throw.
                    int divide = line.IndexOf('=');
                    field = line.Substring(0, divide++);
                    val = line.Substring(divide);
                    SectionPair.Add(field, val);
                }
            }
            sr.Close();
            rwl.ReleaseReaderLock();
        }
        private void WriteToFile()
        {
            rwl.AcquireWriterLock(1000 * 60 * 24);
            // Replaces the whole file with the current map. Each section is written after a blank
            // line, with one key=value line per field.
            StreamWriter sw = new StreamWriter(CnfgAbsPath);
            Dictionary<string, string> SectionPair = new Dictionary<string, string>();
            foreach (string section in CnfgPairs.Keys)
            {
                sw.WriteLine();
                sw.WriteLine("[" + section + "]");
                CnfgPairs.TryGetValue(section, out SectionPair);
                foreach (KeyValuePair<string,string> pair in SectionPair)
                {
                    sw.WriteLine(pair.Key + "=" + pair.Value);
                }
            }
            sw.Close();
            rwl.ReleaseWriterLock();
        }

        public string GetFieldValue(string section, string field)
        {
            Dictionary<string, string> SectionPair = new Dictionary<string, string>();
            string value = String.Empty;
            // When the section itself is missing, this returns an empty string and writes nothing.
            if (CnfgPairs.TryGetValue(section, out SectionPair))
            {
                if (!SectionPair.TryGetValue(field, out value))
                {
                    value = LocketDictionary.GetStringValue(AutoRecoverDictionary, field);
                    // Writes the fallback into the map and rewrites the file, so the next read
                    // finds the field in place.
                    UpdateFieldValue(section, field, value);
                }
            }
            return value;
        }
        public bool GetFieldBoolValue(string section, string field)
        {
            string value = GetFieldValue(section, field);
            // The comparison ignores case, so "True" and "TRUE" count as true and anything else,
            // including an empty value, counts as false.
            if (value.ToUpper().Equals("TRUE"))
            {
                return true;
            }
            return false;
        }
        public void UpdateFieldValue(string section, string field, string value)
        {
            // An update to a section that does not exist changes nothing and writes nothing.
            // Section, field and value are stored trimmed.
            if (CnfgPairs.ContainsKey(section.Trim()))
            {
                Dictionary<string, string> SectionPairs = CnfgPairs[section.Trim()];
                CnfgPairs.Remove(section.Trim());
                SectionPairs.Remove(field);
                SectionPairs.Add(field.Trim(), value.Trim());
                CnfgPairs.Add(section.Trim(), SectionPairs);
                WriteToFile();
            }

        }
        public void UpdateFieldBoolValue(string section, string field, bool value)
        {
            string val = value ? "true" : "false";
            UpdateFieldValue(section, field, val);
        }

    }
}
