/*
 * Plain data for one running instance: process ID, file name, full path and two pipe tokens.
 */
using System;

namespace TestScheduleEditor.ViewModels {
	public class RunningInstance
	{
		public int PID { get; set; }

		public string FileName { get; set; }
		public string FullPath { get; set; }
		public Guid NotificationPipeToken { get; set; }
		public Guid CommandPipeToken { get; set; }
	}
}
