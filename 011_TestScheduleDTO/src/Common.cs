/*
 * Computes a relative path from one location to another by turning both into absolute file URIs
 * and letting Uri.MakeRelativeUri do the work. The source is always treated as a directory, and
 * the target is treated as one only when it has no extension. A trailing separator makes Uri
 * resolve against the folder itself rather than its parent.
 */
using System;
using System.IO;

namespace TestSchedule.DTO
{
    /// <summary>
    /// Common functionality.
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// Gets the relative path from one path to another.
        /// </summary>
        /// <param name="fromPath">Source path.</param>
        /// <param name="toPath">Target path.</param>
        public static string GetRelativePath(string fromPath, string toPath)
        {
            // Empty strings are rejected with ArgumentNullException too, not only null.
            if (string.IsNullOrEmpty(fromPath))
            {
                throw new ArgumentNullException("fromPath");
            }
            if (string.IsNullOrEmpty(toPath))
            {
                throw new ArgumentNullException("toPath");
            }

            Uri fromUri = new Uri(AppendDirectorySeparatorChar(Path.GetFullPath(fromPath), true));
            Uri toUri = new Uri(AppendDirectorySeparatorChar(Path.GetFullPath(toPath), false));
            
            if (fromUri.Scheme != toUri.Scheme)
            {
                return toPath;
            }
            
            // The same location after normalising gives ".", e.g. C:\S and C:\S\ both become
            // C:\S\.
            if (fromUri.Equals(toUri)) {
                return ".";
            }
            
            var relativeUri = fromUri.MakeRelativeUri(toUri);
            
            // Example: from C:\S to C:\S\Results yields "Results/", which is unescaped here so %20
            // turns back into a space, then becomes Results\ below.
            string relativePath = Uri.UnescapeDataString(relativeUri.ToString());

            if (string.Equals(toUri.Scheme, Uri.UriSchemeFile, StringComparison.OrdinalIgnoreCase))
            {
                relativePath = relativePath.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
            }

            return relativePath;
        }

        private static string AppendDirectorySeparatorChar(string path, bool isDir = false)
        {
            // Append a slash only if the path is a directory and does not have one.
            if ((isDir || !Path.HasExtension(path)) && !path.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                return path + Path.DirectorySeparatorChar;
            }
            
            return path;
        }
    }
}
