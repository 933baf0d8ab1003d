using System;
using System.Linq;

namespace SDKExerciserService.Driver.Exceptions
{
    public class ScenarioActionException : Exception
    {
        #region constructors

        /// <summary>
        /// Defaults are set because the properties are meant to be filled in after construction.
        /// </summary>
        public ScenarioActionException(string msg = "") : base(msg)
        {
            SetDefaults();
        }

        public ScenarioActionException(Exception innerException, string msg = "") : base(msg, innerException)
        {
            SetDefaults();
        }
        #endregion

        #region properties

        /// <summary>
        /// Which action has this exception occured in
        /// </summary>
        public string Action { get; set; }

        /// <summary>
        /// Which ID this action had (or -1 if no id is specified in the objects definition for the action)
        /// </summary>
        public int ActionId { get; set; }

        /// <summary>
        /// What type of object is/was this action trying on
        /// </summary>
        public string ObjectType { get; set; }

        /// <summary>
        /// What Id did this object have (in the scenario file) (or empty if no id is specified in json)
        /// </summary>
        public string ObjectId { get; set; }

        #endregion

        #region private methods

        /// <summary>
        /// Sets reasonable default values to the arguments provided in the exception
        /// </summary>
        private void SetDefaults()
        {
            Action = string.Empty;
            // -1 means that no action id was given.
            ActionId = -1;
            ObjectType = string.Empty;
            ObjectId = string.Empty;
        }

        #endregion

        #region static helper methods

        /// <summary>
        /// Returns the exception if the exception given is of type ScenarioActionException or if it is an aggregate
        /// exception containing such an object
        /// </summary>
        /// <param name="ex">The exception in question</param>
        /// <returns>A scenario action exception if ex is of type ScenarioActionException or an aggregate containing one. Null otherwise</returns>
        public static ScenarioActionException GetScenarioActionException(Exception ex)
        {
            // Null when ex is neither this type nor an aggregate.
            var ce = ex as ScenarioActionException;

            // If exception was of wrong type try to extract it from a aggregateException
            var ae = ex as AggregateException;
            // A plain exception that is not of this type yields null.
            if (ae == null)
                return ce;

            // Extracts the first ScenarioActionException
            var scenarioActionException = ae.InnerExceptions
                .FirstOrDefault(iex => iex is ScenarioActionException);

            // Cast it to retrive the scenarioActionException  object if we found one 
            if (scenarioActionException != null)
            {
                ce = scenarioActionException as ScenarioActionException;
            }

            return ce;
        }

        #endregion
    }
}
