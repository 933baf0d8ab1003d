using SDKExerciserService.Driver.QlikCloud;
using System;
using System.Collections.Generic;

namespace SDKExerciserService.Driver.Common
{
    /// <inheritdoc />
    /// <summary>
    /// Flags associated with scenario items field properties and are used in the gui for disabling field editing during 
    /// runtime based on these flags.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class GuiFlagAttribute : Attribute
    {
        private readonly string _flag;
        public string Flag => _flag;

        public GuiFlagAttribute(string flag)
        {
            _flag = flag;
        }
    }

    /// <summary>
    /// Specific flags
    /// </summary>
    public static class GuiFlags
    {
        public const string Cloud = "Cloud";
        public const string File = "File";
        public const string HasSheetId = "HasSheetId";
        public const string IsSheetAction = "IsSheetAction";

        public static Dictionary<string, bool> GetFlagList()
        {
            var flags = new Dictionary<string, bool>();

            //Add Cloud flag
            var cloudFlagUnlocked = CloudAssembly.GetAssembly() != null;
            flags.Add(Cloud, cloudFlagUnlocked);

            return flags;
        }
    }
}
