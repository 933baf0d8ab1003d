using System;
using System.IO;

namespace ModuleComponents
{
   

    /// <summary>
    /// Connect Info object
    /// </summary>
    public class ConnectInfo
    {
        /// <summary>
        /// The complete scenario type name (fully qualified assembly name + namespace + type)
        /// </summary>
        public string ScenarioType { get; set; }

        /// <summary>
        /// The PID
        /// </summary>
        public int PID { get; set; }

        /// <summary>
        /// The path of the JSON config file
        /// </summary>
        public FileInfo ConfigFile { get; set; }

        /// <summary>
        /// The path of the driver DLL
        /// </summary>
        public FileInfo Executable { get; set; }

        /// <summary>
        /// The token of the notification pipe
        /// </summary>
        public Guid NotificationPipeToken { get; set; }

        /// <summary>
        /// The token of the command pipe
        /// </summary>
        public Guid CommandPipeToken { get; set; }
    }
}
