/*
 * Opens a window on one code hierarchy. An existing ZIP named by the first argument is extracted
 * to a temp folder, and the codeHierarchy.xml at its top is loaded in its place.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Windows.Forms;
using PrineVio;

namespace Viewer.Example
{
    static class Program
    {
        /// <summary>
        /// Shows the code hierarchy of an export ZIP, or of a codeHierarchy.xml, in a tree.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            string path = args.Length > 0 ? args[0] : null;
            // The extension test ignores case, so "EXPORT.ZIP" is extracted too; any other path,
            // or a ZIP that does not exist, goes to the loader unchanged.
            if (path != null && path.ToLower().EndsWith(".zip") && File.Exists(path))
            {
                string folder = FilesAndFolders.GetTempFolder("viewer-example");
                ZipFile.ExtractToDirectory(path, folder);
                path = Path.Combine(folder, "codeHierarchy.xml");
            }
            CodeHierarchyToTreeView viewer;
            try
            {
                viewer = new CodeHierarchyToTreeView(path);
            }
            catch (InvalidOperationException e)
            {
                Console.WriteLine(e.Message);
                return;
            }
            Application.EnableVisualStyles();
            Application.Run(new ViewerForm(viewer));
        }
    }
}
