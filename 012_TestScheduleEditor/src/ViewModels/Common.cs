/*
 * Reflects over the loaded TestSchedule.DTO assembly and returns each read-write property declared
 * on a class in the TestSchedule.DTO.TaskSettings namespace.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TestSchedule.DTO.TaskSettings;

namespace TestScheduleEditor.ViewModels
{
	public static class Common
	{
		public static List<PropertyInfo> GetTaskSettingsProperties() {
			// SettingsTypeProperties available to set
			Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == "TestSchedule.DTO");
			// Returns an empty list, not null, when that assembly is not loaded in the current
			// AppDomain.
			if (assembly == null) {
				return new List<PropertyInfo>();
			}
			List<Type> settingsTypes =
				assembly.GetTypes().Where(t => string.Equals(t.Namespace, "TestSchedule.DTO.TaskSettings", StringComparison.Ordinal)
					&& t.IsClass).Distinct().ToList();

			// The DeclaringType check drops properties inherited from classes outside the
			// namespace, and the parameterless GetSetMethod returns only a public setter, so a
			// property with a private setter is excluded even though CanWrite is true.
			return (from type in settingsTypes
				  let stps = type.GetProperties()
				  from stp in stps
				  where stp.CanRead && stp.CanWrite && settingsTypes.Contains(stp.DeclaringType) &&
						stp.GetGetMethod() != null && stp.GetSetMethod() != null
				  select stp).Distinct().ToList();
		}
	}
}
