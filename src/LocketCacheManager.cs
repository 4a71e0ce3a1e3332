/*
 * Builds the per-machine LOCKet data folder under the common application data folder, plus its
 * temp, share and thumb subfolders, and gives the temp database path. Each folder getter creates
 * its folder on first use. Each subfolder path starts from GetLktDataDirectory, so the root exists
 * before a subfolder is made. RemoveTempDirectory empties temp by deleting it recursively and then
 * recreating it.
 */
using System;
using System.IO;

namespace LOCKet
{
    public class LocketCacheManager
    {
        /// <summary>
        /// Directory.CreateDirectory also creates any missing parent folders, so one call is enough
        /// for the root.
        /// </summary>
        public static string GetLktDataDirectory()
        {
            string appDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                                "LOCKet");
            if (!Directory.Exists(appDataFolder))
                Directory.CreateDirectory(appDataFolder);
            return appDataFolder;
        }

        public static string GetLktTempDirectory()
        {
            string tempFolder = Path.Combine(GetLktDataDirectory(), "temp");
            if (!Directory.Exists(tempFolder))
                Directory.CreateDirectory(tempFolder);

            return tempFolder;
        }

        /// <summary>
        /// GetLktTempDirectory runs right after the deletion, so temp ends up existing but empty.
        /// Any exception from either step is caught, so the call returns normally even if only some
        /// files were removed.
        /// </summary>
        public static void RemoveTempDirectory()
        {
            string tempFolder = Path.Combine(GetLktDataDirectory(), "temp");
            if (Directory.Exists(tempFolder))
            {
                try
                {
                    DeleteFileSystemInfo(new DirectoryInfo(tempFolder));
                    GetLktTempDirectory();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Deletion is depth-first: children go before their parent because a non-recursive
        /// directory Delete fails on a non-empty folder.
        /// </summary>
        public static void DeleteFileSystemInfo(FileSystemInfo fileSystemInfo)
        {
            DirectoryInfo directoryInfo = fileSystemInfo as DirectoryInfo;
            if (directoryInfo != null)
            {
                //recursively delete files
                foreach (FileSystemInfo childInfo in directoryInfo.GetFileSystemInfos())
                    DeleteFileSystemInfo(childInfo);
            }

            //set the attribute of fileSystemInfo to Normal
            fileSystemInfo.Attributes = FileAttributes.Normal;
            // The Normal attribute is set first to clear ReadOnly, which would otherwise make
            // Delete throw on that entry.
            fileSystemInfo.Delete();
        }

        /// <summary>
        /// Each fileid gets its own subfolder under share, created on first request.
        /// </summary>
        public static string GetLktLocalShareDirectory(string fileid)
        {
            string shareFolder = Path.Combine(GetLktDataDirectory(), "share");
            shareFolder = Path.Combine(shareFolder, fileid);
            if (!Directory.Exists(shareFolder))
                Directory.CreateDirectory(shareFolder);
            return shareFolder;
        }

        public static string GetLktThumbDirectory()
        {
            string thumbFolder = Path.Combine(GetLktDataDirectory(), "thumb");
            if (!Directory.Exists(thumbFolder))
                Directory.CreateDirectory(thumbFolder);
            return thumbFolder;
        }

        /// <summary>
        /// Only builds the path; the database file is neither created nor checked here.
        /// </summary>
        public static string GetLktTempDatabasePath()
        {
            return Path.Combine(GetLktDataDirectory(), "Temp.db");
        }
    }
}
