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
    /// A list or array property: one child view model per element.
    /// </summary>
    public class AssemblyArrayViewModel : AbstractAssemblyViewModel
    {
        public List<AbstractAssemblyViewModel> Children;

        public AssemblyArrayViewModel(string key, object obj, Type type, SdkExerciserAssembly assembly,
            PropertyChangedEventHandler changedEventHandler, string description)
            : base(key, obj, type, assembly, changedEventHandler, description)
        {
            ChangedEventHandler = changedEventHandler;
            this.PopulateChildren(changedEventHandler);
        }

        public PropertyChangedEventHandler ChangedEventHandler { get; }

        /// <summary>
        /// A null list with no elements added stays null in the file.
        /// </summary>
        public override JToken AsJToken(bool asValue = false)
        {
            JToken value = Object == null && !Children.Any()
                ? JValue.CreateNull()
                : new JArray(Children.Select(c => c.AsJToken(true)));
            return asValue ? value : new JProperty(Key, value);
        }
    }
}
