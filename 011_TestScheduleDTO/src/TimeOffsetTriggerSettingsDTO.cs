/*
 * Holds a delay as separate hours, minutes and seconds with a field-by-field Clone; nothing here
 * combines or range-checks them.
 */
using System;
using Newtonsoft.Json;

namespace TestSchedule.DTO
{
    /// <summary>
    /// Object representing settings for a time offset trigger.
    /// </summary>
    public class TimeOffsetTriggerSettingsDTO : ICloneable
    {
        /// <summary>
        /// Required.Default lets each of the three be absent from JSON, leaving it 0.
        /// </summary>
        [JsonProperty(PropertyName = "hours", Required = Required.Default)]
        public int Hours { get; set; }

        [JsonProperty(PropertyName = "minutes", Required = Required.Default)]
        public int Minutes { get; set; }

        [JsonProperty(PropertyName = "seconds", Required = Required.Default)]
        public int Seconds { get; set; }

        public object Clone()
        {
            return new TimeOffsetTriggerSettingsDTO()
            {
                Hours = this.Hours,
                Minutes = this.Minutes,
                Seconds = this.Seconds
            };
        }
    }
}
