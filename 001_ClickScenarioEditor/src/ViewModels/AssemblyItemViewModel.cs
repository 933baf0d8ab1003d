using System;
using System.ComponentModel;
using System.Globalization;
using ClickScenarioEditor.Abstractions;
using Newtonsoft.Json.Linq;

namespace ClickScenarioEditor.ViewModels
{
    /// <summary>
    /// A single value shown as text: strings, numbers, dates.
    /// </summary>
    public class AssemblyItemViewModel : AbstractAssemblyViewModel
    {
        public AssemblyItemViewModel(string key, object obj, Type type, SdkExerciserAssembly assembly,
            PropertyChangedEventHandler changedEventHandler, string description, bool nullable = false, GuiFlags guiFlags = null)
            : base(key, obj, type, assembly, changedEventHandler, description)
        {
            Nullable = nullable;
            Flags = guiFlags ?? new GuiFlags();
        }

        public bool Nullable { get; }
        public GuiFlags Flags { get; }

        /// <summary>
        /// Text typed in is converted to the item's type; an empty text clears a nullable value.
        /// A text that does not convert throws, which the binding shows as an error.
        /// </summary>
        public object Value
        {
            get { return Object; }
            set
            {
                if (value is string text && Type != typeof(string))
                {
                    if (string.IsNullOrWhiteSpace(text) && Nullable)
                        value = null;
                    else
                        value = Convert.ChangeType(text, Type, CultureInfo.InvariantCulture);
                }
                if (Equals(Object, value)) return;
                Object = value;
                OnPropertyChanged();
            }
        }

        public override JToken AsJToken(bool asValue = false)
        {
            JToken value = Object == null ? JValue.CreateNull() : JToken.FromObject(Object);
            return asValue ? value : new JProperty(Key, value);
        }
    }
}
