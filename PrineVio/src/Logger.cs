/*
 * Appends lines to a log file whose name the constructor picks so that no existing file is reused.
 * An optional LinePrefix template is expanded for each line with the date, the time and the
 * calling member's name, and each line is flushed at once. CloseLogFile ends use of the writer.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

namespace PrineVio
{
    public class Logger
    {
        private StreamWriter Writer;
        public string LogFilePath { get; private set; }
        public string LinePrefix;
        public const string TIME_AND_NAME_PREFIX = "%t %c: ";
        public const string DATE_TIME_PREFIX = "%dt: ";

        public Logger(string DirName, string LogFileName = null)
        {
            if ( !Directory.Exists(DirName) ) throw new InvalidOperationException("Value for argument path is not valid: waiting for an existing folder");

            if (LogFileName == null) LogFileName = "log.txt";

            LogFileName = FilesAndFolders.Normalize(LogFileName);

            string FileExtension = LogFileName.Contains('.') ? Path.GetExtension(LogFileName) : "";

            string LogPath = "", LogName = Path.GetFileNameWithoutExtension(LogFileName);
            int i = 0;
            // Tries the bare name first, then adds 1, 2 and so on: if log.txt exists, log1.txt is
            // tried, then log2.txt.
            do
            {
                
                LogPath = DirName
                    + Path.DirectorySeparatorChar
                    + LogName
                    + (i != 0 ? "" + i : "")
                    + (FileExtension != "" ? FileExtension : "");

                i++;
            }
            while (File.Exists(LogPath));
            
            LogFilePath = LogPath;
            Writer = new StreamWriter(LogPath, true);
            LinePrefix = "";

        }

        private string CompilePrefix(string CallerName)
        {
            string time = DateTime.Now.ToShortTimeString();
            string date = DateTime.Now.ToShortDateString();

            string prefix = LinePrefix;

            // %dt must be replaced before %d and %t, or "%dt" would become the date followed by a
            // literal t.
            prefix = prefix.Replace("%dt", date + " " + time);
            prefix = prefix.Replace("%d", date);
            prefix = prefix.Replace("%t", time);
            prefix = prefix.Replace("%c", CallerName);

            return prefix;
        }

        /// <summary>
        /// CallerMemberName fills CallerName with the calling method's name for %c.
        /// </summary>
        public void AppendLine(string line, [CallerMemberName] string CallerName = "")
        {
            // The compiled prefix is written as it is; the stock prefixes end with their own ": ".
            string prefix = (LinePrefix.Length > 0 ? CompilePrefix(CallerName) : "");

            Writer.WriteLine(prefix + line);
            // Flushing each line makes it reach the file right away rather than on Close.
            Writer.Flush();
        }

        public void CloseLogFile()
        {
            Writer.Close();
        }
    }
}
