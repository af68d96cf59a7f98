/*
 * Wraps the Windows Forms folder, open and save dialogs and adds a few file-system checks. Each
 * dialog helper returns a fallback when the user cancels: an empty string for a folder, an empty
 * array for files, and null for a save path. GetFilesFromDirectory lists the files of a folder
 * and, optionally, of its direct subfolders. IsPathValid accepts one path or an array and requires
 * each to be an absolute loopback path to an existing file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;

namespace ValmeLia.Core.Utils
{
    public static class IOUtils
    {
        public static string SelectDirectory(bool showNewFolderButton = false)
        {
            FolderBrowserDialog dialog = new FolderBrowserDialog
            {
                ShowNewFolderButton = showNewFolderButton
            };

            // Windows Forms dialogs must be shown from an STA thread, otherwise ShowDialog throws.
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                if (dialog?.SelectedPath != null)
                {
                    return dialog.SelectedPath;
                }
            }
            return string.Empty;
        }
        public static string[] SelectFiles(string filter, bool multiselect = true)
        {
            OpenFileDialog dialog = new OpenFileDialog
            {
                Filter = filter,
                Multiselect = multiselect
            };

            if (dialog.ShowDialog() == DialogResult.OK)
            {
                // With multiselect off, FileNames still returns an array, holding the one chosen
                // file.
                return dialog.FileNames;
            }
            return Array.Empty<string>();
        }
        public static string SaveFile(string filter, string title)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                Filter = filter,
                Title = title
            };
            // An accepted dialog with a blank file name also returns null.
            if (saveFileDialog.ShowDialog() == DialogResult.OK && !string.IsNullOrWhiteSpace(saveFileDialog.FileName))
            {
                return saveFileDialog.FileName;
            }
            return null;
        }
        public static List<string> GetFilesFromDirectory(string directoryPath, bool processSubdirectories = false, string filter = "")
        {
            // The filter is a Directory.GetFiles search pattern such as "*.txt". An empty or
            // whitespace filter lists every file, and a missing folder throws
            // DirectoryNotFoundException.
            List<string> files = string.IsNullOrWhiteSpace(filter) ? Directory.GetFiles(directoryPath).ToList() : Directory.GetFiles(directoryPath, filter).ToList();
            if (processSubdirectories)
            {
                // Only immediate subfolders are scanned: for root/a/b, the result holds files from
                // root and root/a but not root/a/b.
                List<string> directories = Directory.GetDirectories(directoryPath).ToList();
                List<string> subdirectoryFiles = new List<string>();
                foreach (string directory in directories)
                {
                    subdirectoryFiles = string.IsNullOrWhiteSpace(filter) ? Directory.GetFiles(directory).ToList() : Directory.GetFiles(directory, filter).ToList();
                    if (subdirectoryFiles.Any())
                    {
                        files.AddRange(subdirectoryFiles);
                    }
                }
            }
            return files;
        }
        public static bool IsPathValid(object path)
        {
            if (path is null) return false;
            if (path is string)
            {
                return IsSinglePathValid((string)path);
            }
            if (path is string[])
            {
                List<bool> results = new List<bool>();
                foreach (var p in (string[])path)
                {
                    results.Add(IsSinglePathValid(p));
                }
                // An empty array passes, because no result is false.
                if (results.Contains(false))
                {
                    return false;
                }
                return true;
            }
            // Any other type, such as a List<string>, returns false.
            return false;
        }
        private static bool IsSinglePathValid(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                return false;

            // Local drive paths form file URIs that count as loopback, so they pass this test.
            // Relative paths and UNC paths to other hosts fail it.
            if (Uri.TryCreate(path, UriKind.Absolute, out Uri uriResult) && uriResult?.IsLoopback == true)
            {
                if (File.Exists(path))
                {
                    return true;
                }
            }
            return false;
        }
        public static bool IsFileLocked(FileInfo file)
        {
            // FileShare.None fails if any other handle is open on the file.
            // UnauthorizedAccessException is not an IOException, so it reaches the caller.
            try
            {
                using FileStream stream = file.Open(FileMode.Open, FileAccess.Read, FileShare.None);
                stream.Close();
            }
            catch (IOException)
            {
                //the file is unavailable because it is:
                //still being written to
                //or being processed by another thread
                //or does not exist (has already been processed)
                return true;
            }
            //file is not locked
            return false;
        }
    }
}
