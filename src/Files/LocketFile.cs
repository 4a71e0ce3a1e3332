/*
 * Holds the description of one protected file and a set of static helpers for handling such files.
 * The instance part is a plain property bag: owner and authorization details, key strings, the
 * original extension, size, type, hash, and the paths of the encrypted and decrypted copies. The
 * static helpers build plain-file and temporary paths, and the naming helpers call each other, for
 * example GetPlainFilePath → ReplaceLktExtension → RemoveFileExtension. Other helpers read a
 * file's id or header through the native LocketCoreApi, copy files with a backup-and-restore step,
 * and delete files on a background thread.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using LOCKet.Task;
using System.Windows.Media.Imaging;

namespace LOCKet.Files
{
    /// <summary>
    /// Marked serializable so a runtime serializer such as BinaryFormatter can persist the private
    /// backing fields below as they are.
    /// </summary>
    [Serializable]
    public class LocketFile
    {
        private string fname;
        
        public string FileName
        {
            get { return fname; }
            set { fname = value; }
        }

        private string mOwnerName;
        
        public string OwnerName
        {
            get { return mOwnerName; }
            set { mOwnerName = value; }
        }

        private string mOwnerId;

        public string OwnerId
        {
            get { return mOwnerId; }
            set { mOwnerId = value; }
        }

        private bool isMine;
        
        public bool IsMine
        {
            get { return isMine; }
            set { isMine = value; }
        }

        private string fileId;

        public string FileId
        {
            get { return fileId; }
            set { fileId = value; }
        }

        private string mOrgExt;

        public string OrgExt
        {
            get { return mOrgExt; }
            set { mOrgExt = value; }
        }

        private string encryptKey;

        public string EncryptKey
        {
            get { return encryptKey; }
            set { encryptKey = value; }
        }

        private string rawFileKey;

        public string RawFileKey
        {
            get { return rawFileKey; }
            set { rawFileKey = value; }
        }

        private bool isAuthorizedToMe;

        public bool IsAuthorizedToMe
        {
            get { return isAuthorizedToMe; }
            set { isAuthorizedToMe = value; }
        }

        private AuthoTypeEnum authoType;

        public AuthoTypeEnum AuthoType
        {
            get { return authoType; }
            set { authoType = value; }
        }

        private long iFileSize;

        public long FileSize
        {
            get { return iFileSize; }
            set { iFileSize = value; }
        }

        private DocType myDocType;

        public DocType FileType
        {
            get { return myDocType; }
            set { myDocType = value; }
        }

        private string deFilePath;

        public string DeFilePath
        {
            get { return deFilePath; }
            set { deFilePath = value; }
        }

        private string enFilePath;

        public string EnFilePath
        {
            get { return enFilePath; }
            set { enFilePath = value; }
        }

        private string fileHash;

        public string FileHash
        {
            get { return fileHash; }
            set { fileHash = value; }
        }

        public LocketFile()
        {
            // A new instance starts out as not owned by the current user; callers set IsMine
            // explicitly.
            isMine = false;
        }

        // remove file
        public static void RemoveFile(string filePath)
        {
            // Only the emptiness check uses the trimmed path; the delete below uses filePath as
            // given. The method returns at once and the deletion happens later on its own thread.
            if (string.IsNullOrEmpty(filePath.Trim())) return;

            // A background thread does not keep the process alive, so a pending delete can be
            // abandoned at shutdown.
            new System.Threading.Thread(_taskRemoveFile) { IsBackground = true }.Start();
            void _taskRemoveFile()
            {
                // Delete failures, such as a file still held open, are swallowed and retried in a
                // tight loop until File.Exists reports the file gone.
                while (System.IO.File.Exists(filePath))
                {
                    try
                    {
                        System.IO.File.Delete(filePath);
                    }
                    catch { }
                }
            }
        }

        public static string GetLocketFileID( string filePath)
        {
            // Returning early also covers an empty path, which would otherwise make po[0] below
            // throw on an empty byte array.
            if (!System.IO.File.Exists(filePath)) return "";

            string ret = string.Empty;

            //*******************get file id
            byte[] po = System.Text.Encoding.Default.GetBytes(filePath);
            // The StringBuilder capacity is the buffer the native call writes the id into. The
            // path is passed as system-default-encoded bytes by reference to the first byte, plus
            // its length.
            StringBuilder sb = new StringBuilder((int)LocketConstant.LKT_HEADER_UUID_LENGTH);
            LocketCoreApi.GetFileID(ref po[0], po.Length, sb);

            ret = sb.ToString();
            return ret.Trim();
        }

        public static string GetLocketFileInfo(string filePath)
        {
            // Same pattern as GetLocketFileID, but the native call fills a header-sized buffer.
            // The result is returned untrimmed.
            if (!System.IO.File.Exists(filePath)) return "";

            string ret = string.Empty;

            //*******************get file header
            byte[] po = System.Text.Encoding.Default.GetBytes(filePath);
            StringBuilder sb = new StringBuilder((int)LocketConstant.LKT_FILE_HEADER_2_LENGTH);
            LocketCoreApi.GetFileHeader(ref po[0], po.Length, sb);

            ret = sb.ToString();
            return ret;
        }

        public static string RemoveFileExtension(string fileName)
        {
            string ret = string.Empty;

            int lastDot = fileName.LastIndexOf('.');
            // A name with no dot yields an empty string, not the input. For example,
            // "report.docx.lkt" gives "report.docx", while "readme" gives "".
            if (-1 != lastDot)
            {
                ret = fileName.Substring(0, lastDot);
            }

            return ret;
        }

        public static string AppendFileExtension(string fileName, string ext)
        {
            return fileName + "." + ext;
        }

        public static string GetPlainFilePath(string fileName, string ext)
        {
            string plainFilePath = ReplaceLktExtension(fileName, ext);

            // On a name clash, a timestamp formatted "yyyy-MM-dd HH-mm-ss" goes in parentheses
            // before the extension, e.g. "C:\a\report.docx" becomes "C:\a\report(<time>).docx".
            // Only one attempt is made, so two calls within the same second produce the same path.
            if( System.IO.File.Exists(plainFilePath) )
            {
                plainFilePath = RemoveFileExtension(plainFilePath);
                string time = DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss");

                plainFilePath = plainFilePath + "(" + time + ")." + ext;
            }

            return plainFilePath;
        }

        public static string ReplaceLktExtension(string filePath, string ext)
        {
            // Strips the last extension (normally ".lkt"), then checks whether what remains
            // already ends in ext. For example, "photo.jpg.lkt" with "JPG" returns "photo.jpg",
            // and "photo.lkt" with "jpg" returns "photo.jpg".
            string filePathNoLktExt = RemoveFileExtension(filePath);
            string orgExt = System.IO.Path.GetExtension(filePathNoLktExt);

            if( orgExt.Trim().Length > 0 )
            {
                int orgExtLen = ext.Length;
                // The comparison drops the leading dot from Path.GetExtension's result and ignores
                // case.
                if (orgExt.Remove(0,1).ToUpper().Equals(ext.ToUpper())) return filePathNoLktExt;
            }

            // If filePath had no dot at all, RemoveFileExtension returned "", so the result is
            // just "." + ext.
            return AppendFileExtension(filePathNoLktExt, ext);
        }

        public static string GetLocketDir()
        {
            // The Locket folder under the user's temp path is created on first use, so callers can
            // write into it immediately.
            string ret = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "Locket");
            if (!System.IO.Directory.Exists(ret))
                System.IO.Directory.CreateDirectory(ret);

            return ret;
        }

        public static string GetLocketTempFilePath( string fileName)
        {
            // The name is a fresh Path.GetRandomFileName value inside GetLocketDir's folder.
            return System.IO.Path.Combine(GetLocketDir(), System.IO.Path.GetRandomFileName());
        }

        // validate locket file
        public static bool ValidateLocketFile( string filePath, out string fileID )
        {
            fileID = string.Empty;

            filePath = filePath.Trim();

            if (!System.IO.File.Exists(filePath)) return false;

            fileID = GetLocketFileID(filePath);
            
            return !string.IsNullOrEmpty(fileID);
        }

        /// <summary>
        /// The file is moved within its own directory to a random name. On any failure the method
        /// returns an empty string instead of throwing, so callers must check for "".
        /// </summary>
        public static string RenameFileWithRandomName( string filePath)
        {
            string newFileName = System.IO.Path.GetRandomFileName();
            string parentDir = System.IO.Path.GetDirectoryName(filePath);
            string newFilePath = Path.Combine(parentDir, newFileName);
            try
            {
                System.IO.File.Move(filePath, newFilePath);
            } 
            catch
            {
                newFilePath = string.Empty;
                return newFilePath;
            }

            return newFilePath;
        }

        public static string GetFileInCascadeRandomDirectory(string fileName)
        {
            string parentDir = LocketCacheManager.GetLktTempDirectory();
            string cascadeDir1 = Path.GetRandomFileName();
            string cascadeDir2 = Path.GetRandomFileName();

            cascadeDir1 = validateName(cascadeDir1);
            cascadeDir2 = validateName(cascadeDir2);

            parentDir = Path.Combine(parentDir, cascadeDir1);
            parentDir = Path.Combine(parentDir, cascadeDir2);

            if( !Directory.Exists( parentDir ))
            {
                try
                {
                    Directory.CreateDirectory(parentDir);
                } catch 
                {
                    // If the nested folders cannot be created, the file is placed directly in the
                    // system temp folder instead, with the same name.
                    return Path.Combine(Path.GetTempPath(), Path.GetFileName(fileName));                    
                }
            }

            return Path.Combine(parentDir, Path.GetFileName(fileName));
        }

        public static string GetTempPlainFilePath( string fileName)
        {
            return Path.Combine(LocketCacheManager.GetLktTempDirectory(), fileName);
        }

        private static string validateName(string name)
        {
            // Each character in the combined invalid file-name and invalid path-character sets is
            // removed from the name.
            string invalidChar = new string(Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars());
            string ret = name;
            foreach ( char c in invalidChar )
            {
                ret = ret.Replace(c.ToString(), "");
            }

            return ret;
        }

        public static string GetRandomFilePathWithName()
        {
            // The file name itself is also random, so the whole path is three random components
            // under the lkt temp directory.
            return GetFileInCascadeRandomDirectory(Path.GetRandomFileName());
        }

        public static long GetFileSize(string filepath)
        {
            // FileInfo.Length throws for a missing file; there is no existence check here.
            FileInfo fInfo = new FileInfo(filepath);
            return fInfo.Length;
        }

        public static FileActionStatusEnum SafeCopyFile(string sourcePath, string destinationPath, bool couldOverwrite)
        {
            FileActionStatusEnum fileStatus = FileActionStatusEnum.F_OK;

            // Without overwrite permission, an existing destination is left alone. The copy
            // instead goes to a timestamped sibling, e.g. "out.txt" becomes "out(yyyy-MM-dd
            // HH-mm-ss).txt".
            if (false == couldOverwrite)
            {
                if (System.IO.File.Exists(destinationPath))
                {
                    string desDir = Path.GetDirectoryName(destinationPath);
                    string filaName = Path.GetFileNameWithoutExtension(destinationPath);
                    string fileExt = Path.GetExtension(destinationPath);

                    string newfileTime = System.DateTime.Now.ToString("(yyyy-MM-dd HH-mm-ss)");

                    destinationPath = Path.Combine(desDir, filaName + newfileTime + fileExt);
                }
            }

            // Path.GetTempFileName creates an empty file and returns its full path. Combine
            // therefore yields that same path, and the backup copy overwrites that file.
            string bkTempFilePath = Path.Combine(Path.GetTempPath(), Path.GetTempFileName());
            bool destinationDeleted = false;

            try
            {
                if (true == couldOverwrite && System.IO.File.Exists(destinationPath))
                {
                    // Back up the existing file, then overwrite it
                    System.IO.File.Copy(destinationPath, bkTempFilePath, true);
                    System.IO.File.Delete(destinationPath);
                    // This flag marks the point after which the original destination exists only
                    // in the backup. The catch block uses it to decide whether to restore.
                    destinationDeleted = true;
                    System.IO.File.Copy(sourcePath, destinationPath, true);
                }
                else
                    System.IO.File.Copy(sourcePath, destinationPath, true);
            }
            catch (System.Exception)
            {
                fileStatus = FileActionStatusEnum.F_ERROR;
                // Restore only happens if the delete succeeded. A failure earlier in the sequence
                // leaves the destination untouched, and the method still reports F_ERROR.
                if (destinationDeleted)
                    System.IO.File.Copy(bkTempFilePath, destinationPath, true);
            }

            return fileStatus;
        }

        public static bool IsLink(string shortcutFilename)
        {
            return false;
        }

        public static string GetShortcutTarget(string shortcutFilename)
        {
            return "";
        }

        public static string RemoveSourceExtension(string fileName)
        {
            // The directory and last extension are dropped, then the next extension is replaced
            // with ".lkt". For example, "C:\x\a.docx.tmp" gives "a" + ".lkt" = "a.lkt"? No:
            // "a.docx" → Replace(".docx", ".lkt") → "a.lkt". A name like "report.tmp" becomes
            // "report" + ".lkt".
            string ret = Path.GetFileNameWithoutExtension(fileName);

            string ext = Path.GetExtension(ret);

            if (!string.IsNullOrEmpty(ext))
            {
                // string.Replace swaps every occurrence of ext in the name, not just the trailing
                // one.
                ret = ret.Replace(ext, ".lkt");
            }
            else ret += ".lkt";

            return ret;
        }

        public static string RemoveLKTExtension(string fileName)
        {
            // Every occurrence is removed, not only a trailing one. Only the exact all-lower and
            // all-upper spellings match, so ".Lkt" stays.
            string ret = fileName.Replace(".lkt", "");

            ret = ret.Replace(".LKT", "");

            return ret;
        }

        private static string GetSourceFileExtension(string filePath)
        {
            string SOURCE_FILEEXT = "LOCKET"; // magic key
            string ret = string.Empty;

            if (File.Exists(filePath)) {

                // The file is decoded as an image through WPF's BitmapFrame to read its EXIF-style
                // metadata.
                var img = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                var decoder = BitmapFrame.Create(img);
                var metadata = decoder.Metadata as BitmapMetadata;
                if (null != metadata && null != metadata.CameraManufacturer && null != metadata.CameraModel)
                {
                    string man = metadata.CameraManufacturer.Trim().ToUpper();
                    ret = metadata.CameraModel.Trim();
                    // A value is returned only when the trimmed, uppercased manufacturer equals
                    // the constant and the camera model has at least 32 characters. The first 32
                    // characters of the model are kept; in every other case the result is an empty
                    // string.
                    if (man.Equals(SOURCE_FILEEXT) && !string.IsNullOrEmpty(ret) && 32 <= ret.Length)
                    {
                        ret = ret.Substring(0, 32);
                    }
                    else ret = string.Empty;
                }
            }

            return ret;
        }

    }
}
