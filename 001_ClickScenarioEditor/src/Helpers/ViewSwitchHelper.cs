/*
 * Maps a UI element to a ViewTypes value by matching the name of its runtime class against the
 * enum member names.
 */
using System;
using System.Windows;

namespace ClickScenarioEditor.Helpers
{
    public static class ViewSwitchHelper
    {
        // Define an enum.
        public enum ViewTypes
        {
            AssemblyArrayView,
            AssemblyBoolView,
            AssemblyEnumView,
            AssemblyIdItemView,
            AssemblyItemView,
            AssemblyObjectView,
            Unknown
        }

        // Get ViewType  
        public static ViewTypes GetViewType(UIElement uiElement)
        {
            ViewTypes myStatus;
            // GetType().Name is the short class name without the namespace.
            var s = uiElement.GetType().Name;
            // The match ignores case, and any name with no matching member gives Unknown.
            if (!Enum.TryParse(s, true, out myStatus))
            {
                return ViewTypes.Unknown;
            }
            return myStatus;
        }
    }
}
