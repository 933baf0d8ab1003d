/*
 * Holds a boolean-typed value for JSON output: the constructor rejects any non-Boolean type once
 * the base constructor has run, and AsJToken returns either a key/value property or only its
 * value.
 */
using System;
using System.ComponentModel;
using ClickScenarioEditor.Abstractions;
using Newtonsoft.Json.Linq;

namespace ClickScenarioEditor.ViewModels
{
    public class AssemblyBoolViewModel : AbstractAssemblyViewModel
    {
        public AssemblyBoolViewModel (string key, object obj, Type type, SdkExerciserAssembly assembly,
            PropertyChangedEventHandler changedEventHandler, string description)
            : base (key, obj, type, assembly, changedEventHandler, description)
        {
            // GetTypeCode also reports Boolean for an enum whose underlying type is bool, so such
            // types pass this check.
            if (Type.GetTypeCode (Type) != TypeCode.Boolean) {
                throw new InvalidOperationException (
                    $"Type {Type} is not boolean" );
            }
        }

        public override JToken AsJToken (bool asValue = false)
        {
            JProperty jProperty = new JProperty (Key, Object);
            // With asValue true, the property is built and only its Value token is returned,
            // dropping the key.
            if (asValue == false)
                return jProperty;
            return jProperty.Value;
        }
    }
}
