namespace ModuleComponents
{
    using System;
    using System.IO;

    /// <summary>
    /// Provides information about details for what scenario to run.
    /// </summary>
    public class ExecuteInfo
    {
       
        /// <summary>
        /// Gets or sets the current scenario type that is executed.
        /// </summary>
        public string ScenarioType { get; set; }


        /// <summary>
        /// Gets or sets the executable that should be run.
        /// </summary>
        public FileInfo Executable { get; set; }


        /// <summary>
        /// Gets or sets the configuration file.
        /// </summary>
        public FileInfo ConfigFile { get; set; }

        /// <summary>
        /// Occurs when the scenario has changed.
        /// </summary>
        public event EventHandler<EventArgs> ScenarioChanged;

        /// <summary>
        /// Raises the <see cref="ScenarioChanged" /> event.
        /// </summary>
        /// <param name="sender">Object that sends the event</param>
        /// <param name="args">Event arguments</param>
        public void OnScenarioChanged(object sender, EventArgs args)
        {
            // Handlers receive the sender passed in, not this instance. Nothing here raises the
            // event when ScenarioType or the files change, so callers must invoke it after setting
            // them.
            if (ScenarioChanged != null)
            {
                ScenarioChanged(sender, args);
            }
        }

   }
}
