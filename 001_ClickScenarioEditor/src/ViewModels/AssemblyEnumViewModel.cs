using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ClickScenarioEditor.Abstractions;
using ClickScenarioEditor.Helpers;
using Newtonsoft.Json.Linq;

namespace ClickScenarioEditor.ViewModels
{
    /// <summary>
    /// An enum value chosen from a list; written to the file by member name.
    /// </summary>
    public class AssemblyEnumViewModel : AbstractAssemblyViewModel
    {
        public AssemblyEnumViewModel(string key, object obj, Type type, SdkExerciserAssembly assembly,
            PropertyChangedEventHandler changedEventHandler, string description)
            : base(key, obj, type, assembly, changedEventHandler, description)
        {
        }

        public Enum Value
        {
            get { return (Enum)Object; }
            set
            {
                if (Equals(Object, value)) return;
                Object = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The members offered: those not marked [Browsable(false)] and whose GuiFlag (if any) the
        /// driver has switched on, plus the current value.
        /// </summary>
        public IEnumerable<Enum> Values
        {
            get { return Enum.GetValues(Type).Cast<Enum>().Where(v => v.Equals(Value) || IsShown(v)).ToList(); }
        }

        private bool IsShown(Enum member)
        {
            if (!(member.GetAttributeOfType<BrowsableAttribute>()?.Browsable ?? true)) return false;
            var flagType = Assembly?.GetGuiFlagAttributeType();
            if (flagType == null) return true;
            // A GuiFlag names a GuiFlags property, e.g. "Cloud"; the member shows when it is true.
            return member.GetAttributeList(flagType).All(flag =>
                typeof(GuiFlags).GetProperty(flagType.GetProperty("Flag")?.GetValue(flag) as string ?? "")?.GetValue(Assembly.Flags) is true);
        }

        public override JToken AsJToken(bool asValue = false)
        {
            JToken value = Object == null ? JValue.CreateNull() : new JValue(Object.ToString());
            return asValue ? value : new JProperty(Key, value);
        }
    }
}
