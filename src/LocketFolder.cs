using System;
using System.IO;

namespace LOCKet
{
    /// <summary>
    /// The utilities about folders.
    /// </summary>
    public class LocketFolder
    {
        /// <summary>
        /// Determine whether a folder is a special folder.
        /// </summary>
        /// <param name="folderPath">the folder path.</param>
        /// <returns>indicate whether it is a special folder.</returns>
        public static bool IsSpecialFolder(string folderPath)
        {
            string path = Directory.GetParent(Environment.GetFolderPath(Environment.SpecialFolder.System)).FullName;
            if (folderPath.Equals(path, StringComparison.InvariantCultureIgnoreCase)) return true;

            foreach (Environment.SpecialFolder item in Enum.GetValues(typeof(Environment.SpecialFolder)))
            {
                path = Environment.GetFolderPath(item);
                if (folderPath.Equals(path, StringComparison.InvariantCultureIgnoreCase)) return true;
            }

            return false;
        }
    }
}
