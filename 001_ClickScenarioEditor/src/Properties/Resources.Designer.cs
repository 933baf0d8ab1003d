namespace ClickScenarioEditor.Properties
{
    /// <summary>
    /// Strongly-typed access to the strings in Resources.resx.
    /// </summary>
    public class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal Resources() { }

        public static global::System.Resources.ResourceManager ResourceManager =>
            resourceMan ?? (resourceMan = new global::System.Resources.ResourceManager("ClickScenarioEditor.Properties.Resources", typeof(Resources).Assembly));

        public static global::System.Globalization.CultureInfo Culture { get; set; }

        public static string menuItem_Add_ScenarioItem => ResourceManager.GetString("menuItem_Add_ScenarioItem", Culture);
        public static string menuItem_Insert_Before => ResourceManager.GetString("menuItem_Insert_Before", Culture);
        public static string menuItem_Insert_After => ResourceManager.GetString("menuItem_Insert_After", Culture);
        public static string menuItem_Collapse_All => ResourceManager.GetString("menuItem_Collapse_All", Culture);
        public static string menuItem_Expand_All => ResourceManager.GetString("menuItem_Expand_All", Culture);
        public static string INFO_Key_is_Empty => ResourceManager.GetString("INFO_Key_is_Empty", Culture);
        public static string Unknown_child_type_treating_as_item => ResourceManager.GetString("Unknown_child_type_treating_as_item", Culture);
        public static string ConfirmRemoveActionDialog_Title => ResourceManager.GetString("ConfirmRemoveActionDialog_Title", Culture);
        public static string Dialog_checkbox_Always_Show => ResourceManager.GetString("Dialog_checkbox_Always_Show", Culture);
        public static string DialogButton_No => ResourceManager.GetString("DialogButton_No", Culture);
        public static string DialogButton_Yes => ResourceManager.GetString("DialogButton_Yes", Culture);
    }
}
