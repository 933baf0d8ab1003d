using System;
using System.IO;
using Microsoft.Win32;

namespace ModuleComponents.Helpers
{
    /// <summary>
    /// File dialogs for the modules. A cancelled dialog gives an empty string; relative folders are
    /// taken from the program's base directory.
    /// </summary>
    public static class FileBrowser
    {
        private const string JsonFilter = "JSON Files (*.json)|*.json|All Files|*.*";

        private const string EXECUTIONS_FOLDER = "Executions";

        /// <summary>Asks for a JSON file to open, starting in the given folder when one is given.</summary>
        public static string OpenJsonFile(string dir = "")
        {
            var dialog = new OpenFileDialog { DefaultExt = ".json", Filter = JsonFilter, CheckFileExists = true };
            if (!string.IsNullOrWhiteSpace(dir))
                dialog.InitialDirectory = GetFullPathFor(dir);
            return dialog.ShowDialog() == true ? dialog.FileName : string.Empty;
        }

        /// <summary>Asks where to save a JSON file, starting in the given folder when one is given.</summary>
        public static string GetJsonSaveFilePath(string dir = "")
        {
            var dialog = new SaveFileDialog { DefaultExt = ".json", Filter = JsonFilter, OverwritePrompt = true };
            if (!string.IsNullOrWhiteSpace(dir))
                dialog.InitialDirectory = GetFullPathFor(dir);
            return GetSaveFilePath(dialog);
        }

        /// <summary>Shows the given save dialog and returns the chosen path.</summary>
        public static string GetSaveFilePath(SaveFileDialog dialog)
        {
            return dialog.ShowDialog() == true ? dialog.FileName : string.Empty;
        }

        /// <summary>The absolute path for a path relative to the program's base directory; a rooted path stays.</summary>
        public static string GetFullPathFor(string path)
        {
            return Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path ?? string.Empty));
        }

        public static string GetDefaultExecutionsFolder()
        {
            return GetFullPathFor(EXECUTIONS_FOLDER);
        }
    }
}
