/*
 * Holds log text with its source host and time; strings start null.
 */
using System;

namespace SDKExerciserService.Model.DTO
{
	public class OnlineLogMessage
	{
		public string Data { get; set; }
		public string Hostname { get; set; }
		public DateTime Timestamp { get; set; }
	}
}
