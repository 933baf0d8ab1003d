/*
 * Reads attributes declared on an enum member through reflection, finding the member by the name
 * that ToString returns. One method returns the first attribute of type T or null, the other
 * returns every match.
 */
using System;

namespace ClickScenarioEditor.Helpers
{
    public static class EnumHelper
    {
        public static T GetAttributeOfType<T>(this Enum enumVal) where T : Attribute
        {
            // The value must be a named member. Otherwise GetMember finds nothing and indexing [0]
            // throws.
            var attributes = enumVal.GetType().GetMember(enumVal.ToString())[0].GetCustomAttributes(typeof(T), false);
            return (attributes.Length > 0) ? (T)attributes[0] : null;
        }

        public static System.Collections.Generic.IEnumerable<object> GetAttributeList(this Enum enumVal, Type attributeType)
        {
            var attributes = enumVal.GetType().GetMember(enumVal.ToString())[0].GetCustomAttributes(attributeType, false);
            return attributes;
        }
    }
}
