using System.Reflection;

namespace ClickScenarioEditor.Attributes
{
	public static class DescriptionExtensions
	{
		/// <summary>
		/// The text of the member's DescriptionAttribute (the driver's translated descriptions
		/// derive from it), or null.
		/// </summary>
		public static string GetDescription(this MemberInfo memberInfo)
		{
			return SdkExerciserAssembly.GetDescription(memberInfo);
		}
	}
}
