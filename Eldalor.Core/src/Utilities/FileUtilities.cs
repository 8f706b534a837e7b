/*
 * Path helpers: a check of a path string against the characters Path.GetInvalidPathChars lists,
 * and a recursive walk that collects file paths from a folder tree.
 */
namespace Utilities
{
    using System.Collections.Generic;
    using System.IO;

    public static class FileUtilities
    {
        public static bool FilePathHasInvalidChars(string path)
        {
            // A null or empty path gives false rather than an error.
            return !string.IsNullOrEmpty(path) && path.IndexOfAny(Path.GetInvalidPathChars()) >= 0;
        }

        /// <summary>
        /// Adds the full path of every file under the folder, subfolders included.
        /// </summary>
        public static void EnumerateAtPath(DirectoryInfo directory, ref List<string> files)
        {
            foreach (FileInfo file in directory.GetFiles())
            {
                files.Add(file.FullName);
            }

            // A folder's own files are appended before its subfolders are walked, and the list is
            // only appended to, so entries already in it stay.
            foreach (DirectoryInfo subDirectory in directory.GetDirectories())
            {
                EnumerateAtPath(subDirectory, ref files);
            }
        }
    }
}
