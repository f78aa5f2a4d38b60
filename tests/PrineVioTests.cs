/*
 * Exercises the PrineVio helper library one area per test: moving and erasing folder trees,
 * splitting and normalizing file names, numbered log files, starting programs with redirected
 * streams, URL handler registration, member lookups and a lock-guarded value. Each test works in
 * its own fresh temp folder from TestSupport.NewFolder or under a random slug, so runs never see
 * each other's files or registry keys.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using PrineVio;
using Xunit;

namespace Tests
{
    public class PrineVioTests
    {
        [Fact]
        public void MergeMovesTheTreeAndEraseFolderEmptiesIt()
        {
            string source = TestSupport.NewFolder();
            string destination = TestSupport.NewFolder();
            // The destination already holds sub/a.txt with "old", so the merge has to overwrite a
            // file inside a nested folder and not only move new files across.
            Directory.CreateDirectory(source + "/sub");
            Directory.CreateDirectory(destination + "/sub");
            File.WriteAllText(source + "/sub/a.txt", "new");
            File.WriteAllText(source + "/b.txt", "b");
            File.WriteAllText(destination + "/sub/a.txt", "old");

            FilesAndFolders.Merge(source, destination);

            // After the merge the source folder itself is gone, and the clashing file carries the
            // source's content.
            Assert.False(Directory.Exists(source));
            Assert.Equal("new", File.ReadAllText(destination + "/sub/a.txt"));
            Assert.True(File.Exists(destination + "/b.txt"));
            // Without the second argument EraseFolder keeps the folder and removes only its
            // entries; passing true removes the folder as well.
            FilesAndFolders.EraseFolder(destination);
            Assert.Empty(Directory.GetFileSystemEntries(destination));
            FilesAndFolders.EraseFolder(destination, true);
            Assert.False(Directory.Exists(destination));
            // The first merge removed the source, so merging from it again throws
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => FilesAndFolders.Merge(source, destination));
        }

        [Fact]
        public void NameHelpersSplitNamesAndNormalizeRefusesAnInvalidReplacement()
        {
            // Only the last dot splits: a.tar.gz keeps a.tar as the stem and .gz as the extension,
            // false drops the leading dot, and a name without a dot gives an empty extension.
            Assert.Equal("a.tar", FilesAndFolders.GetFilePathWithoutExt("a.tar.gz"));
            Assert.Equal(".gz", FilesAndFolders.GetFileExtension("a.tar.gz"));
            Assert.Equal("gz", FilesAndFolders.GetFileExtension("a.tar.gz", false));
            Assert.Equal("", FilesAndFolders.GetFileExtension("a"));
            Assert.Equal("f.txt", FilesAndFolders.GetFileName("/x/y/f.txt"));
            // By default the separator becomes an underscore; asking for '/' itself as the
            // replacement throws InvalidOperationException.
            Assert.Equal("x_y", FilesAndFolders.Normalize("x/y"));
            Assert.Throws<InvalidOperationException>(() => FilesAndFolders.Normalize("x/y", '/'));
            // With no separator given, the parts are joined by single spaces.
            Assert.Equal("a b c", Strings.ConcatWith(new[] { "a", "b", "c" }));
        }

        [Fact]
        public void LoggerNumbersItsFilesAndExpandsPrefixTokens()
        {
            string folder = TestSupport.NewFolder();
            // Both loggers use the same folder and name: the first takes run.txt, so the second is
            // numbered run1.txt.
            Logger first = new Logger(folder, "run.txt");
            Logger second = new Logger(folder, "run.txt");
            // %c becomes the name of the method that logs, here this test, and %d the current
            // short date.
            second.LinePrefix = "%c %d: ";

            second.AppendLine("line");
            first.CloseLogFile();
            second.CloseLogFile();

            Assert.Equal(folder + "/run1.txt", second.LogFilePath);
            Assert.Equal("LoggerNumbersItsFilesAndExpandsPrefixTokens " + DateTime.Now.ToShortDateString() + ": line", File.ReadAllText(second.LogFilePath).Trim());
            // The logger's folder has to exist already.
            Assert.Throws<InvalidOperationException>(() => new Logger(folder + "/missing"));
        }

        [Fact]
        public void StartRedirectsTheProgramsInputAndOutput()
        {
            // With true as the last argument both standard streams are redirected, so the test can
            // feed the shell a line and read its reply.
            Process shell = ProcessStarting.Start("/bin/sh", "-c \"read line; echo got $line\"", true);
            shell.StandardInput.WriteLine("it");
            Assert.Equal("got it", shell.StandardOutput.ReadLine());
            shell.WaitForExit();
            // Each argument of a list reaches the program as one, spaces and quotes included.
            shell = ProcessStarting.Start("/bin/sh", new[] { "-c", "echo \"$0|$1\"", "a b", "say \"hi\"" }, true);
            // sh -c puts the items after the script into $0 and $1, so "a b" and say "hi" come
            // back intact around the bar.
            Assert.Equal("a b|say \"hi\"", shell.StandardOutput.ReadLine());
            shell.WaitForExit();
        }

        [Fact]
        public void URLsAreRegisteredAndUnregistered()
        {
            // A random slug keeps the registry key unique to this run.
            string slug = "tests-" + Guid.NewGuid().ToString("N");
            ProcessStarting.RegisterURL("Tests", slug, "/usr/bin/app");

            Assert.True(ProcessStarting.IsURLRegistered(slug));
            // The open command quotes both the program path and the %1 placeholder.
            Assert.Equal("\"/usr/bin/app\" \"%1\"", Registry.ClassesRoot.OpenSubKey(slug + @"\shell\open\command").GetValue(""));
            // Registering a scheme that is already there throws, and so does unregistering one
            // that is gone.
            Assert.Throws<InvalidOperationException>(() => ProcessStarting.RegisterURL("Tests", slug, "/usr/bin/app"));
            ProcessStarting.UnregisterURL(slug);
            Assert.False(ProcessStarting.IsURLRegistered(slug));
            Assert.Throws<InvalidOperationException>(() => ProcessStarting.UnregisterURL(slug));
        }

        [Fact]
        public void IntrospectionFindsPublicMembersAndOverloads()
        {
            // Checked against a string: it has Length and IndexOf, but no Size and no Missing.
            Assert.True(Introspection.PropertyAvailable("text", "Length"));
            Assert.False(Introspection.PropertyAvailable("text", "Size"));
            Assert.True(Introspection.MethodAvailable("text", "IndexOf"));
            Assert.False(Introspection.MethodAvailable("text", "Missing"));
        }

        [Fact]
        public void ThreadSafelyDoMakesReadModifyWriteAtomic()
        {
            // Four threads each run a million increments through ThreadSafelyDo; the value is
            // handed to the lambda by ref, so a lost update would show as a total below 4,000,000.
            GenericThreadSafeObject<int> counter = new GenericThreadSafeObject<int>(0);
            Thread[] threads = Enumerable.Range(0, 4).Select(i => new Thread(() =>
            {
                for (int n = 0; n < 1000000; n++)
                {
                    counter.ThreadSafelyDo((ref int value) => value++);
                }
            })).ToArray();
            Array.ForEach(threads, thread => thread.Start());
            Array.ForEach(threads, thread => thread.Join());
            // Val is read only after every thread has joined.
            Assert.Equal(4000000, counter.Val);
        }
    }
}
