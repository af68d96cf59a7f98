using System;
using System.Runtime.InteropServices;

namespace ValmeLia.Core.Models.Enums
{
    /// <summary>
    /// Resolves a KnownFolder to its path for the current user through the Windows shell.
    /// </summary>
    public static class KnownFolders
    {
        private static readonly Guid[] _folderIds =
        {
            new Guid("56784854-C6CB-462B-8169-88E350ACB882"), // Contacts
            new Guid("374DE290-123F-4565-9164-39C4925E467B"), // Downloads
            new Guid("1777F761-68AD-4D8A-87BD-30B759FA33DD"), // Favorites
            new Guid("BFB9D5E0-C6A9-404C-B2B2-AE6DB6AF4968"), // Links
            new Guid("4C5C32FF-BB9D-43B0-B5B4-2D72E54EAAA4"), // SavedGames
            new Guid("7D1D3A04-DEBB-4115-95CF-2F29DA2920DA"), // SavedSearches
        };

        public static string GetPath(KnownFolder knownFolder)
        {
            SHGetKnownFolderPath(_folderIds[(int)knownFolder], 0, IntPtr.Zero, out var path);
            return path;
        }

        [DllImport("shell32", CharSet = CharSet.Unicode, ExactSpelling = true, PreserveSig = false)]
        private static extern void SHGetKnownFolderPath([MarshalAs(UnmanagedType.LPStruct)] Guid rfid, uint dwFlags, IntPtr hToken, out string pszPath);
    }
}
