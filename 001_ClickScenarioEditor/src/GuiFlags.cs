using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ModuleComponents.Logging;

namespace ClickScenarioEditor
{
	/// <summary>
	/// Helper class that stores all gui flags set at either the item class or the item's property. 
	/// This class implements <see cref="GuiFlags"/> by the constructor. Flags is not hard coded here since different Drivers may have different Flags set.
	/// GuiFlag are controller from the sdk executable either at the item class or per property
	/// </summary>
	public class GuiFlags
	{
		/// <summary>
		/// Copies only public read/write bool properties whose names appear in the dictionary;
		/// unknown keys are ignored and missing keys leave the flag false.
		/// </summary>
		public GuiFlags(IReadOnlyDictionary<string, bool> flagDict)
		{
			foreach (var propertyInfo in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(pI => pI.CanRead && pI.CanWrite && pI.PropertyType == typeof(bool)))
				if (flagDict.ContainsKey(propertyInfo.Name))
					propertyInfo.SetValue(this, flagDict[propertyInfo.Name]);
		}
		public GuiFlags()
		{

		}
		public GuiFlags(MemberInfo info) : this(info.CustomAttributes)
		{}

		public GuiFlags(IEnumerable<CustomAttributeData> customAttributes)
		{
			// Matches the attribute by simple type name only, so a GuiFlagAttribute from any
			// driver assembly counts.
			foreach (var attribute in customAttributes.Where(attribute => attribute.AttributeType.Name.Equals("GuiFlagAttribute")))
				foreach (var constructorArgument in attribute.ConstructorArguments)
					if (!SetFlag(constructorArgument.Value.ToString()))
						Log.Warn("GuiFlag not set " + constructorArgument, new object[0]);
		}

		public bool Cloud { get; private set; }
		public bool File { get; private set; }
		public bool HasSheetId { get; private set; }
		public bool IsSheetAction { get; private set; }

		/// <summary>
		/// Returns false when no public property has this name; otherwise sets it to true. Flags
		/// can only be switched on here, never off.
		/// </summary>
		public bool SetFlag(string name)
		{
			var propertyInfos = GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
			if (propertyInfos.All(n => n.Name != name))
				return false;

			var propertyInfo = propertyInfos.First(p => p.Name == name);
			propertyInfo.SetValue(this, true);
			return true;
		}
	}
}
