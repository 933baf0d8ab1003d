/*
 * Reports that a host is alive, with status text and version; the constructor stamps the current
 * local time and empty strings.
 */
using System;

namespace SDKExerciserService.Model.DTO
{
    public class Ping
    {
        public string Hostname { get; set; }
        public DateTime AliveTimestamp { get; set; }
        public string Status { get; set; }
		public string Version { get; set; }

		public Ping()
        {
            Hostname = string.Empty;
            AliveTimestamp = DateTime.Now;
            Status = string.Empty;
			Version = string.Empty;
		}
    }
}
