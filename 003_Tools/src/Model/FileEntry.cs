/*
 * Wraps a single settings file name given at construction.
 */
namespace Tools.Model
{
    public class FileEntry
    {
        public FileEntry(string s)
        {
            SettingsFile = s;
        }

        public string SettingsFile { get; set; }
    }
}
