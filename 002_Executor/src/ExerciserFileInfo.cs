/*
 * Wraps a FileInfo so wrappers with the same full path are equal and hash alike, and display the
 * path relative to the SDKExerciser folder.
 */
using System;
using System.IO;

namespace Executor
{
    public class ExerciserFileInfo
    {
        public FileInfo FileInfo { get; private set; }
        public ExerciserFileInfo(FileInfo fi)
        {
            if (fi == null)
            {
                throw new NullReferenceException();
            }

            FileInfo = fi;
        }

        public override bool Equals(Object obj)
        {
            var mySel = obj as ExerciserFileInfo;
            // Ordinal, case-sensitive comparison, so paths differing only in letter case are
            // unequal.
            return mySel != null && FileInfo != null && FileInfo.FullName.Equals(mySel.FileInfo.FullName);
        }

        public override int GetHashCode()
        {
            return FileInfo.FullName.GetHashCode();
        }

        public override string ToString()
        {
            var sdkRoot = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SDKExerciser");
            // With base C:\app\, "C:\app\SDKExerciser\t\a.xml" becomes "t\a.xml"; other paths stay
            // full.
            return FileInfo.FullName.Replace(string.Format("{0}\\", sdkRoot), "");
        }
    }
}
