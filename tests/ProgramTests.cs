/*
 * These tests run the built program as a separate dotnet process on a fresh temporary folder tree,
 * then read the log.txt it writes into that folder and check both which folders remain and the
 * exact log lines. start launches a process and blocks until it exits, and run builds on it. The
 * second test uses chattr to make a file undeletable and clears that flag in finally so the tree
 * can still be removed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace DeleteEmptyFolders.Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// Expected separator line; a correct log frames its header and footer with four of these.
        /// </summary>
        private const string rule = "-----------------------------------";

        private static void start(string fileName, params string[] arguments)
        {
            using (Process process = Process.Start(fileName, arguments))
            {
                process.WaitForExit();
            }
        }

        /// <summary>
        /// Starts the built program as its own process, as users do: it ends itself with
        /// Environment.Exit on failure, so it cannot run inside the test host.
        /// </summary>
        private static string[] run(string folder)
        {
            start("dotnet", Path.Combine(AppContext.BaseDirectory, "DeleteEmptyFolders.dll"), folder);
            // The log lives inside the scanned folder and is read only after start has waited for
            // the process to exit.
            return File.ReadAllLines(Path.Combine(folder, "log.txt"));
        }

        private static string deleted(string dir) => String.Format("Deleted: {0} ", dir);

        [Fact]
        public void deletesEmptyFoldersPassByPassAndLogsEach()
        {
            string root = Directory.CreateTempSubdirectory().FullName;
            string a = Path.Combine(root, "a"), b = Path.Combine(a, "b"), c = Path.Combine(b, "c");
            string hidden = Path.Combine(root, "hidden"), readOnly = Path.Combine(root, "readOnly");
            string song = Path.Combine(root, "keep", "song.mp3");
            Directory.CreateDirectory(c);
            Directory.CreateDirectory(hidden);
            File.WriteAllText(Path.Combine(hidden, ".thumbs"), "x");
            Directory.CreateDirectory(readOnly);
            File.WriteAllText(Path.Combine(readOnly, ".cover"), "x");
            File.SetAttributes(Path.Combine(readOnly, ".cover"), FileAttributes.ReadOnly);
            Directory.CreateDirectory(Path.GetDirectoryName(song));
            File.WriteAllText(song, "x");

            string[] log = run(root);

            Assert.False(Directory.Exists(a));
            Assert.False(Directory.Exists(hidden));
            Assert.False(Directory.Exists(readOnly));
            Assert.True(File.Exists(song));
            // Eleven lines: rule, Started, rule, five Deleted lines (c, hidden, readOnly, b, a),
            // rule, Finished, rule.
            Assert.Equal(11, log.Length);
            Assert.Equal(new[] { rule, rule, rule, rule }, new[] { log[0], log[2], log[^3], log[^1] });
            Assert.StartsWith("Started: ", log[1]);
            Assert.StartsWith("Finished: ", log[^2]);
            // The first pass deletes the folders without subfolders, in scan order; each later
            // pass deletes the parent that the one before it emptied.
            Assert.Equal(new[] { deleted(c), deleted(hidden), deleted(readOnly) }.Order(), log[3..6].Order());
            // Unlike the first pass, these two lines are compared in order, since b empties only
            // after c goes and a only after b.
            Assert.Equal(new[] { deleted(b), deleted(a) }, log[6..8]);
            Directory.Delete(root, true);
        }

        [Fact]
        public void firstFailedDeleteLogsTheErrorAndEndsTheRun()
        {
            string root = Directory.CreateTempSubdirectory().FullName;
            string stuck = Path.Combine(root, "stuck");
            string locked = Path.Combine(stuck, ".locked");
            Directory.CreateDirectory(stuck);
            File.WriteAllText(locked, "x");
            // The immutable attribute makes the delete of stuck fail, even for the file's owner.
            start("chattr", "+i", locked);
            try
            {
                string[] log = run(root);

                // The three error lines close the log, with no footer after them.
                Assert.Equal(String.Format("Error deleting: {0} ", stuck), log[^3]);
                Assert.StartsWith("Error message: ", log[^2]);
                Assert.Equal("Exiting application", log[^1]);
                Assert.DoesNotContain(log, line => line.StartsWith("Finished: "));
                Assert.True(Directory.Exists(stuck));
            }
            finally
            {
                // The flag has to be cleared first, or Directory.Delete here would fail too.
                start("chattr", "-i", locked);
                Directory.Delete(root, true);
            }
        }
    }
}
