using Newtonsoft.Json;
using System;

namespace TestSchedule.DTO
{
    /// <summary>
    /// Object representing a dependency link to another task in a test schedule.
    /// </summary>
    public class DependencyDTO : ICloneable
    {
        /// <summary>
        /// The ID of the task being waited on; it must be present in the JSON.
        /// </summary>
        [JsonProperty(PropertyName = "id", Required = Required.Always)]
        public int Id { get; set; }

        /// <summary>
        /// Returns a new instance with the same Id.
        /// </summary>
        public object Clone()
        {
            return new DependencyDTO()
            {
                Id = this.Id
            };
        }
    }
}
