using System;
using System.Linq;
using System.IO;

namespace GenericUnits.Utils
{
    public class FolderAndFilesUtils
    {
        /// <summary>
        /// Cleans the file name and adds a counter until the path is unused. For "a.xml" with
        /// "a.xml" and "a0.xml" already present, the result is "a1.xml". The counter goes straight
        /// after the name, and the first counter used is 0.
        /// </summary>
        public static String UniqAndValidFileName(String path, String filename = "")
        {
            // The alternative separator ('/' on Windows) becomes the directory separator before
            // the split, so a path written with either keeps its folders.
            path = path.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
            var spath = path.Split(Path.DirectorySeparatorChar);
            // When no file name is given, the last path segment becomes the file name.
            if (filename.Length == 0)
            {
                filename = spath[spath.Length - 1];
                spath[spath.Length - 1] = "";
            }

            var extension = "";
            if (filename.Contains('.'))
            {
                extension = PrineVio.FilesAndFolders.GetFileExtension(filename, true);
                filename = PrineVio.FilesAndFolders.GetFilePathWithoutExt(filename);
            }

            var folderPath = spath[0];
            for (int th_path = 1; th_path < spath.Length; th_path++)
            {
                if (spath[th_path].Length > 0)
                {
                    folderPath = folderPath + Path.DirectorySeparatorChar + spath[th_path];
                }
            }
            var nb = 0;
            // The name is cut to 150 characters before the extension is added back.
            if (filename.Length > 150)
            {
                filename = filename.Substring(0, 150);
            }
            foreach (var c in (new string(Path.GetInvalidFileNameChars()) + " &@=<>;").ToCharArray())
            {
                filename = filename.Replace(c, '_');
            }
            // Characters outside ASCII are encoded with code page 1251 and then read back as
            // ASCII, so each one becomes a single ASCII character and the path stays ASCII. The
            // '?' that they become is not valid in a file name, so it becomes an underscore.
            filename = System.Text.Encoding.ASCII.GetString(System.Text.Encoding.GetEncoding(1251).GetBytes(filename)).Replace('?', '_');
            var completefilepath = folderPath + Path.DirectorySeparatorChar + filename + extension;
            while (File.Exists(completefilepath))
            {
                completefilepath = folderPath + Path.DirectorySeparatorChar + filename + nb + extension;
                nb++;
            }
            return completefilepath;
        }

        // accept a folder, get subfolders and moves all the files
        public static void MoveSubFoldersFiles(string to, string from)
        {
            // Files found directly in the 'from' folder are not moved, only files in its
            // subfolders at any depth. Name clashes get a numeric suffix.
            foreach (var folder in Directory.EnumerateDirectories(from))
            {
                foreach (var file in Directory.EnumerateFiles(folder))
                {
                    File.Move(file, UniqAndValidFileName(to + Path.DirectorySeparatorChar + Path.GetFileName(file)));
                }
                MoveSubFoldersFiles(to, folder);
            }
        }

    }

}
