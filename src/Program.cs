/*
 * Finds folders under a starting directory that hold no subfolders and no visible files, and
 * either deletes them or only logs them, depending on the deleteFiles constant. Main repeats
 * passes: scanForEmptyDirectories walks the tree, filling the shared directoriesToDelete list and
 * setting runScan, then deleteDirectories removes what was found. Passes go on until one finds
 * nothing, so chains of nested empty folders are removed from the bottom up. Every step is
 * appended to a log file.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace DeleteEmptyFolders
{
    class Program
    {
        /// <summary>
        /// REMEMBER TO CHECK THIS SETTING
        /// </summary>
        private const bool deleteFiles = true;
        /// <summary>
        /// REMEMBER TO CHECK THIS SETTING
        /// </summary>
        private static string startingDirectory ="D:\\Music" ;
        /// <summary>
        /// REMEMBER TO CHECK THIS SETTING
        /// </summary>
        private static string logFile = "D:\\Music\\log.txt";

        /// <summary>
        /// Rebuilt from scratch on each pass of the loop in Main.
        /// </summary>
        private static List<string> directoriesToDelete;
        /// <summary>
        /// Keeps the loop in Main running; cleared at the start of a pass and set again only when
        /// the scan lists a folder.
        /// </summary>
        private static bool runScan;
        
        static void Main(string[] args)
        {
            if (args.Length > 0)
            {
                startingDirectory = args[0];
                // The log sits inside the scanned tree. It is written before the first scan, so
                // the root always holds a visible file and is never listed.
                logFile = Path.Combine(startingDirectory, "log.txt");
            }
            runScan = true;

            logMessage("-----------------------------------");
            logMessage("Started: " + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString());
            logMessage("-----------------------------------");
            while (runScan)
            {
                runScan = false;
                directoriesToDelete = new List<string>();
                scanForEmptyDirectories(new DirectoryInfo(startingDirectory));
                // Deleting can leave parents empty, so the loop runs again: for A\B with B empty,
                // pass one deletes B and pass two deletes A.
                if (runScan && deleteFiles){
                    deleteDirectories();
                }
                else
                {
                    foreach (string dir in directoriesToDelete)
                    {
                        logMessage(String.Format("Empty: {0} ", dir));
                    }
                    // In report-only mode a single pass is enough, since nothing changes on disk.
                    runScan = false;
                }
            }
            logMessage("-----------------------------------");
            logMessage("Finished: " + DateTime.Now.ToShortDateString());
            logMessage("-----------------------------------");
        }

        private static void deleteDirectories()
        {
            foreach (string dir in directoriesToDelete)
            {
                try
                {
                    DirectoryInfo directory = new DirectoryInfo(dir);
                    // Clears the folder's own attributes so that a read-only folder can be
                    // removed.
                    directory.Attributes = FileAttributes.Normal;
                    string[] files = Directory.GetFiles(dir);
                    foreach(var f in files)
                    {
                        FileAttributes attributes = File.GetAttributes(f);

                        if ((attributes & FileAttributes.ReadOnly) != 0)
                        {
                            File.SetAttributes(f, attributes & ~FileAttributes.ReadOnly);
                        }
                    }
                    Directory.Delete(dir, true);
                    logMessage(String.Format("Deleted: {0} ", dir));
                }
                catch (Exception ex)
                {
                    logMessage(String.Format("Error deleting: {0} ", dir));
                    logMessage(String.Format("Error message: {0} ", ex.Message));
                    logMessage("Exiting application");
                    // The first failure ends the whole program with exit code 0, so later entries
                    // in the list are not handled.
                    Environment.Exit(0);
                }
            }
        }
        public static void scanForEmptyDirectories(DirectoryInfo directory)
        {
            // Despite its name, this flag turns true when content is found; it stays false only
            // with no visible files and no subfolders.
            bool empty = false;
            FileInfo[] files = directory.GetFiles("*.*");
            foreach (FileInfo file in files)
            {
                bool hiddenFile = (file.Attributes & System.IO.FileAttributes.Hidden) == System.IO.FileAttributes.Hidden;
                if (!hiddenFile) //hidden files don't count as content
                {
                    empty = true;
                }
            }

            DirectoryInfo[] directories = directory.GetDirectories("*.*");
            foreach (DirectoryInfo dir in directories)
            {
                // Children are scanned first, so they are listed before their parent, and any
                // subfolder at all counts as content for this pass.
                scanForEmptyDirectories(dir);
                empty = true;
            }

            if (!empty)
            {
                directoriesToDelete.Add(directory.FullName);
                empty = true;//set empty so it doesn't get hit again
                runScan = true;
            }
        }

        public static void logMessage(string logMessage)
        {
            // The file is opened and closed for each message, so every line is already on disk if
            // the program exits.
            using (StreamWriter w = File.AppendText(logFile))
            { 
                w.WriteLine(logMessage);
                //update the underlying file
                w.Flush();
            }
        }
    }
}
