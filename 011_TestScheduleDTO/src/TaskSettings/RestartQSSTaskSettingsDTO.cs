/*
 * Settings for a task that restarts chosen services on a server, with one flag per service, a
 * timeout and an account choice. All properties are Required.Always, so Json.NET rejects input
 * that omits any of them or gives null. The constructor supplies the timeout and account defaults,
 * and JSON values overwrite them on load.
 */
using System;
using Newtonsoft.Json;

namespace TestSchedule.DTO.TaskSettings
{
    public class RestartQSSTaskSettingsDTO : ICloneable
    {
        public const int DEFAULT_RESTART_TIMEOUT_SEC = 120;
        public const bool USE_CURRENT_USER_AS_SVC = true;

        /// <summary>
        /// Restart flags start false and Server starts null until set.
        /// </summary>
        public RestartQSSTaskSettingsDTO()
        {
            RestartTimeoutSeconds = DEFAULT_RESTART_TIMEOUT_SEC;
            UseCurrentUserAsServiceAccount = USE_CURRENT_USER_AS_SVC;
        }
        
        [JsonProperty(PropertyName = "server", Required = Required.Always)]
        public string Server { get; set; }

        [JsonProperty(PropertyName = "restartEngine", Required = Required.Always)]
        public bool RestartEngine { get; set; }

        [JsonProperty(PropertyName = "restartProxy", Required = Required.Always)]
        public bool RestartProxy { get; set; }

        [JsonProperty(PropertyName = "restartScheduler", Required = Required.Always)]
        public bool RestartScheduler { get; set; }

        [JsonProperty(PropertyName = "restartPrinting", Required = Required.Always)]
        public bool RestartPrinting { get; set; }

        [JsonProperty(PropertyName = "restartRepository", Required = Required.Always)]
        public bool RestartRepository { get; set; }

        [JsonProperty(PropertyName = "restartTimeoutSeconds", Required = Required.Always)]
        public int RestartTimeoutSeconds { get; set; }
        
        [JsonProperty(PropertyName = "useCurrentUserAsServiceAccount", Required = Required.Always)]
        public bool UseCurrentUserAsServiceAccount { get; set; }

        /// <summary>
        /// Every member is a value type or an immutable string, so this memberwise copy is fully
        /// independent of the original.
        /// </summary>
        public object Clone()
        {
            return new RestartQSSTaskSettingsDTO()
            {
                RestartEngine = this.RestartEngine,
                RestartProxy = this.RestartProxy,
                RestartPrinting = this.RestartPrinting,
                RestartScheduler = this.RestartScheduler,
                RestartRepository = this.RestartRepository,
                RestartTimeoutSeconds = this.RestartTimeoutSeconds,
                Server = this.Server,
                UseCurrentUserAsServiceAccount = this.UseCurrentUserAsServiceAccount
            };
        }
    }
}
