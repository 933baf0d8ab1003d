/*
 * Describes one exerciser driver DLL together with the console executable found beside it, and
 * bases each description's identity on that executable's full path, so descriptions can be
 * compared, hashed and shown as a path relative to the SDKExerciser folder under the application
 * base directory.
 */
using System;
using System.IO;
using System.Linq;

namespace ModuleComponents.Helpers
{
    /// <summary>
    /// Class to hold exerciser driver information.
    /// </summary>
    public class ExerciserDescription
    {
        /// <summary>
        /// Create the <see cref="ExerciserDescription"/> object.
        /// Basically holds the driver directory and the exerciser Name and console path.
        /// </summary>
        public ExerciserDescription(string name, FileInfo driver)
        {
            Name = name;
            Driver = driver;
            // Resolved once here; the property has no setter, so it stays fixed for the object's
            // lifetime.
            Executable = FindExecutable(driver);
            IsCustom = false;
        }

        /// <summary>
        /// User friendly Driver name
        /// </summary>
        public string Name
        {
            get; set;
        }

        public bool IsCustom
        {
            get;set;
        }

        /// <summary>
        /// Driver DLL path
        /// </summary>
        public FileInfo Driver
        {
            get;
            set;
        }


        /// <summary>
        /// Console driver path
        /// </summary>
        public FileInfo Executable
        {
            get;
        }


        private static FileInfo FindExecutable(FileInfo driver)
        {
            var dir = driver.Directory;

            // Searches the driver's folder and all its subfolders; any SDKExerciserConsole.exe
            // match comes before NPExerciserConsole.exe, and the result is null when neither
            // exists.
            if (dir != null)
                return dir
                    .GetFiles("SDKExerciserConsole.exe", SearchOption.AllDirectories)
                    .Concat(
                        dir.GetFiles("NPExerciserConsole.exe", SearchOption.AllDirectories)
                    )
                    .ToArray()
                    .FirstOrDefault();

             throw new FileNotFoundException("Directory for <" + driver.Name + "> not found!");
        }

        public override bool Equals(object obj)
        {
            var desctrip = obj as ExerciserDescription;
            // Descriptions with a null Executable are never equal, not even to themselves.
            return desctrip != null && Executable != null && desctrip.Executable != null && Executable.FullName.Equals(desctrip.Executable.FullName);
        }

        public override int GetHashCode()
        {
            return Executable != null ? Executable.FullName.GetHashCode() : 0;
        }

        public override String ToString()
        {
            // Example: with base directory C:\App, an executable at
            // C:\App\SDKExerciser\V2\SDKExerciserConsole.exe shows as V2\SDKExerciserConsole.exe;
            // Executable must be non-null here.
            var pth = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SDKExerciser");
            return Executable.FullName.Replace(pth + Path.DirectorySeparatorChar, "");
        }
    }
}
