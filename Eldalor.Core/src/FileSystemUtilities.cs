/*
 * Copies a directory tree recursively, creating each destination folder as it goes.
 */
namespace Eldalor.Core
{
    using System.IO;

    public static class FileSystemUtilities
    {
        /// <summary>
        /// Copy a folder's files, and its subfolders when asked, creating the destination and
        /// overwriting files already there.
        /// </summary>
        public static void DirectoryCopy(string source, string destination, bool copySubDirs)
        {
            DirectoryInfo directory = new DirectoryInfo(source);
            // The check comes before any destination folder is made, so a missing source leaves
            // nothing behind.
            if (!directory.Exists)
            {
                throw new DirectoryNotFoundException("Source directory does not exist or could not be found: " + source);
            }

            Directory.CreateDirectory(destination);
            foreach (FileInfo file in directory.GetFiles())
            {
                file.CopyTo(Path.Combine(destination, file.Name), true);
            }

            // With copySubDirs false, only the top-level files are copied. Each recursive call
            // passes true, so once it is true the whole subtree is copied.
            if (copySubDirs)
            {
                foreach (DirectoryInfo subDirectory in directory.GetDirectories())
                {
                    DirectoryCopy(subDirectory.FullName, Path.Combine(destination, subDirectory.Name), true);
                }
            }
        }
    }
}
