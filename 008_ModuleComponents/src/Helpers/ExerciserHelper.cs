/*
 * Scans the SDKExerciser folder under the application base directory for driver DLLs, orders them
 * by the exerciser sort order from the GUI settings, and wraps each one in an
 * ExerciserDescription. Drivers whose name is not in that sort order are marked as custom.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System;
using ModuleComponents.Settings;

namespace ModuleComponents.Helpers
{
    /// <summary>
    /// This is a helper class for exerciser interactions
    /// </summary>
    public class ExerciserHelper
    {

        /// <summary>
        /// Static method for scanning SDKExerciser directory for available drivers
        /// </summary>
        /// <returns>
        /// Drivers directory list after scan
        /// </returns>
        public static IEnumerable<ExerciserDescription> GetExerciserList()
        {
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SDKExerciser");
            var directoryScanResult = new DirectoryInfo(path);

            var resultList = new List<ExerciserDescription>();

            // A missing folder yields null rather than an empty list, so callers must check for
            // it.
            if (!directoryScanResult.Exists)
                return null;

            //  now get all drivers and save the list
            var driversList = SortExerciserVersions(
                directoryScanResult.GetFiles("SDKExerciser*.Driver.dll", SearchOption.AllDirectories)
                .Concat(
                    directoryScanResult.GetFiles("NPExerciser*.dll", SearchOption.AllDirectories)).ToArray())
                .ToArray();

            foreach (FileInfo driver in driversList)
            {
                var dir = driver.Directory;
                if (dir != null)
                {
                    //  if we found the driver directory, add it to the list
                    var driverName = dir.FullName.Replace(directoryScanResult.FullName + Path.DirectorySeparatorChar, "");
                    var desc = new ExerciserDescription(driverName, driver);

                    // This matches the whole relative name, while sorting matches only the
                    // innermost folder name, so a nested driver can be sorted early yet still be
                    // custom.
                    if (!GuiSettings.GetSettings().ExerciserSortOrder.Contains(driverName))
                    {
                        desc.IsCustom = true;
                    }
                    resultList.Add(desc);
                }
            }
            return resultList;
        }

        private static IEnumerable<FileInfo> SortExerciserVersions(FileInfo[] driversList)
        {
            var list = GuiSettings.GetSettings().ExerciserSortOrder;
            // All entries are the same FileInfo instances from driversList, so the set drops
            // repeats even though FileInfo compares by reference.
            var sortedDrivers = new HashSet<FileInfo>();
            foreach (var exercsierFolderName in list)
            {
                foreach (var driverInfo in driversList)
                {
                    if (driverInfo.Directory != null && driverInfo.Directory.Name == exercsierFolderName)
                    {
                        sortedDrivers.Add(driverInfo);
                    }
                }
            }

            // Drivers not named in the sort order follow in scan order after the ones already
            // placed.
            foreach (var driverInfo in driversList)
            {
                if (!sortedDrivers.Contains(driverInfo))
                {
                    sortedDrivers.Add(driverInfo);
                }
                
            }
            
                
            return sortedDrivers;
        }
    }
}
