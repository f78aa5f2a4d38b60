/*
 * Static helpers for folder trees, file locks, temp folders, hashing and file-name strings.
 * GetTempFolder uses Normalize and EraseFolder, and the public Merge starts the recursive
 * protected one with the source folder as the base for rewriting paths. No state is kept between
 * calls.
 */
using System;
using System.IO;
using System.Linq;

namespace PrineVio
{
    public class FilesAndFolders
    {
        /// <summary>
        /// Files go first, and each subfolder is emptied by recursion before it is removed, since
        /// Directory.Delete without its recursive flag needs an empty folder; a missing folder is
        /// ignored.
        /// </summary>
        public static void EraseFolder(string FolderPath, bool DeleteMe = false)
        {
            if (Directory.Exists(FolderPath))
            {
                var files = Directory.EnumerateFiles(FolderPath);
                foreach (var filePath in files)
                {
                    File.Delete(filePath);
                }

                var dirs = Directory.EnumerateDirectories(FolderPath);
                foreach (var dirPath in dirs)
                {
                    EraseFolder(dirPath, true);
                }

                // Delete it self too
                if (DeleteMe)
                {
                    Directory.Delete(FolderPath);
                }
            }
        }

        /// <summary>
        /// Any failure to open the file for read and write counts as locked, not only a sharing
        /// conflict.
        /// </summary>
        public static bool IsLocked(string PathToFile)
        {
            if ( !File.Exists(PathToFile) ) throw new ArgumentException("Invalid file path: " + PathToFile);

            try
            {
                File.Open(PathToFile, FileMode.Open).Close();
            }

            catch (Exception)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// An existing folder is emptied but kept. The empty-name check sits outside the try, so it
        /// stays an ArgumentException, while other failures become an IOException.
        /// </summary>
        public static string GetTempFolder(string Name = "dramevio-automation")
        {
            if (Name.Equals("")) throw new ArgumentException("Parameter \"Name\" must not be empty");
            string TempDir = Path.GetTempPath() + Normalize(Name, '_');

            try
            {
                if (!Directory.Exists(TempDir))
                {
                    Directory.CreateDirectory(TempDir);
                }

                else
                {
                    EraseFolder(TempDir);
                }

                return TempDir;
            }

            catch (Exception)
            {
                throw new IOException("Failed to create temporary folder");
            }
        }

        /// <summary>
        /// Target paths swap BasePath for DestFolderPath, so base C:\a and destination C:\b send
        /// C:\a\x\f.txt to C:\b\x\f.txt; the source folder is deleted after its content has moved.
        /// </summary>
        protected static void Merge(string SourceFolderPath, string DestFolderPath, string BasePath)
        {
            var newFolder = SourceFolderPath.Replace(BasePath, DestFolderPath);
            if ( !Directory.Exists(newFolder) ) Directory.CreateDirectory(newFolder);

            foreach (var FilePath in Directory.EnumerateFiles(SourceFolderPath))
            {
                var DestFilePath = FilePath.Replace(BasePath, DestFolderPath);
                
                // Overwrite existing file - Copy element
                if (File.Exists(DestFilePath)) File.Delete(DestFilePath);
                // The old file is deleted first because the two-argument File.Move fails when the
                // target exists.
                File.Move(FilePath, DestFilePath);

            }

            foreach (var Folder in Directory.EnumerateDirectories(SourceFolderPath))
            {
                // Copy directory
                Merge(Folder, DestFolderPath, BasePath);
            }

            // Remove it
            Directory.Delete(SourceFolderPath);

        }
        /// <summary>
        /// Afterwards the source tree is gone and only DestFolderPath holds its files.
        /// </summary>
        public static void Merge(string SourceFolderPath, string DestFolderPath)
        {
            if ( !Directory.Exists(SourceFolderPath) ) throw new ArgumentException("Source folder doesn't exists (" + SourceFolderPath + ")");
            if ( !Directory.Exists(DestFolderPath) ) Directory.CreateDirectory(DestFolderPath);

            Merge(SourceFolderPath, DestFolderPath, SourceFolderPath);
        }

        /// <summary>
        /// Returns the digest as Base64, which is 24 characters for MD5's 16 bytes, not as hex.
        /// </summary>
        public static string MD5(string FilePath)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                return Convert.ToBase64String(md5.ComputeHash(File.ReadAllBytes(FilePath)));
            }
        }

        /// <summary>
        /// Each invalid file-name character is replaced, so "a/b" becomes "a_b".
        /// </summary>
        public static string Normalize(string FileOrFolderName, char Replacement = '_')
        {
            char[] InvalidChars = Path.GetInvalidFileNameChars();
            if (InvalidChars.Contains(Replacement)) throw new InvalidOperationException("Cannot replace pathes invalid chars by " + Replacement + " wich is also an invalid char");

            foreach (char c in InvalidChars)
            {
                FileOrFolderName = FileOrFolderName.Replace(c, Replacement);
            }

            return FileOrFolderName;
        }

        /// <summary>
        /// Cuts at the last dot, so "archive.tar.gz" gives "archive.tar"; with no dot the input is
        /// returned.
        /// </summary>
        public static string GetFilePathWithoutExt(string Filename)
        {
            if (Filename.Contains("."))
            {
                int LastPoint = Filename.LastIndexOf(".");
                return Filename.Substring(0, LastPoint);
            }
            else
            {
                return Filename;
            }
        }

        /// <summary>
        /// "archive.tar.gz" gives ".gz", or "gz" when IncludePoint is false; with no dot the result
        /// is "".
        /// </summary>
        public static string GetFileExtension(string Filename, bool IncludePoint = true)
        {
            if (Filename.Contains("."))
            {
                int LastPoint = Filename.LastIndexOf(".") + (IncludePoint ? 0 : 1);
                return Filename.Substring(LastPoint, Filename.Length - LastPoint);
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Only Path.DirectorySeparatorChar splits the path, so on Windows "C:\x\y.txt" gives
        /// "y.txt".
        /// </summary>
        public static string GetFileName(string Filename)
        {
            if ( Filename.Contains(Path.DirectorySeparatorChar) )
            {
                int LastSlash = Filename.LastIndexOf(Path.DirectorySeparatorChar) + 1;
                return Filename.Substring(LastSlash, Filename.Length - LastSlash);
            }

            else
            {
                return Filename;
            }
        }
    }
}
