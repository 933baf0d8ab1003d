/*
 * Builds a one-line, readable description of what must happen before a task can start. The public
 * method switches on the task's trigger type and casts its settings to the matching DTO. The
 * completion and startup formatters list the dependency ids. They then call the time-offset
 * formatter in delay mode and append its text as a "+ … delay" suffix. A trigger type not listed
 * in the switch gives an empty string.
 */
using System;
using System.Linq;
using System.Text;
using TestSchedule.DTO;

namespace TestScheduleEditor.Model
{
	public class PrerequisitesInfo
	{
		/// <summary>Returns the dependent prerequisites for starting a task</summary>
		public static string GetPrerequisites(TaskDTO task)
		{
			switch (task.TriggerType)
			{
				case TriggerType.TimeOffset:
					// The cast throws InvalidCastException if TriggerSettings does not match
					// TriggerType, so the two must be kept in step.
					return GetPrerequisites((TimeOffsetTriggerSettingsDTO)task.TriggerSettings);

				case TriggerType.TaskCompletion:
					return GetPrerequisites((TaskCompletionTriggerSettingsDTO)task.TriggerSettings);

				case TriggerType.TaskStartup:
					return GetPrerequisites((TaskStartupTriggerSettingsDTO)task.TriggerSettings);

				default: return String.Empty;
			}//switch
		}//GetPrerequisites

		private static string GetPrerequisites(TimeOffsetTriggerSettingsDTO timeOffset, bool isAdditionalDelay = false)
		{
			var sb = new StringBuilder();
			// Only positive parts are written, so zero or negative values drop out; Hours=1,
			// Minutes=0, Seconds=30 gives "1 hours, 30 seconds".
			if (timeOffset.Hours > 0)
				sb.AppendFormat("{0} hours", timeOffset.Hours);
			if (timeOffset.Minutes > 0)
				sb.AppendFormat("{0}{1} minutes", (sb.Length > 0) ? ", " : "", timeOffset.Minutes);
			if (timeOffset.Seconds > 0)
				sb.AppendFormat("{0}{1} seconds", (sb.Length > 0) ? ", " : "", timeOffset.Seconds);

			// In delay mode the bare text is returned, and it may be empty, so callers can skip
			// the delay suffix when there is no offset.
			if (isAdditionalDelay)
				return sb.ToString();

			// Example: "1 hours, 30 seconds past test start"; if all three parts are zero the
			// result is "Starts immediately".
			if (sb.Length > 0)
				sb.Append(" past test start");
			else
				sb.Append("Starts immediately");
			return sb.ToString();
		}//GetPrerequisites

		private static string GetPrerequisites(TaskCompletionTriggerSettingsDTO taskCompletion)
		{
			var sb = new StringBuilder();
			if (taskCompletion.OnSuccessOnly)
				sb.Append("Successful completion ");
			else
				sb.Append("Completion ");

			// With no dependency tasks, no "of" clause is added and only the opening phrase is
			// left.
			if (taskCompletion.Tasks.Count > 1)
			{
				// Each id is written as " id,"; the next line removes the last comma, so ids 3 and
				// 5 give "Completion of all tasks: 3, 5".
				var list = taskCompletion.Tasks.Aggregate(new StringBuilder(), (b, d) => b.AppendFormat(" {0},", d.Id));
				list.Remove(list.Length - 1, 1);
				sb.AppendFormat("of {0} tasks:{1}", (taskCompletion.WaitMode == WaitMode.All) ? "all" : "any of", list);
			}//if
			else if (taskCompletion.Tasks.Count == 1)
			{
				sb.AppendFormat("of task {0}", taskCompletion.Tasks[0].Id);
			}//else if

			// A 10 minute offset adds " + 10 minutes delay".
			var delay = GetPrerequisites(taskCompletion.TimeOffset, true);
			if (!String.IsNullOrEmpty(delay))
				sb.AppendFormat(" + {0} delay", delay);

			return sb.ToString();
		}//GetPrerequisites

		private static string GetPrerequisites(TaskStartupTriggerSettingsDTO taskStartup)
		{
			// Follows the same steps as the completion formatter, with a fixed opening phrase and
			// no success-only choice.
			var sb = new StringBuilder("On startup ");

			if (taskStartup.Tasks.Count > 1)
			{
				var list = taskStartup.Tasks.Aggregate(new StringBuilder(), (b, d) => b.AppendFormat(" {0},", d.Id));
				list.Remove(list.Length - 1, 1);
				sb.AppendFormat("of {0} tasks:{1}", (taskStartup.WaitMode == WaitMode.All) ? "all" : "any of", list);
			}//if
			else if (taskStartup.Tasks.Count == 1)
			{
				sb.AppendFormat("of task {0}", taskStartup.Tasks[0].Id);
			}//else if

			var delay = GetPrerequisites(taskStartup.TimeOffset, true);
			if (!String.IsNullOrEmpty(delay))
				sb.AppendFormat(" + {0} delay", delay);

			return sb.ToString();
		}//GetPrerequisites
	}//PrerequisitesInfo
}//TestScheduleEditor.Model
