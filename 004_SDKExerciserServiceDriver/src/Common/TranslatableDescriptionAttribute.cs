/*
 * A DescriptionAttribute whose text is looked up by key in the project's resources.
 */
using SDKExerciserService.Driver.Properties;
using System.ComponentModel;
using System.Globalization;
using System.Resources;

namespace SDKExerciserService.Driver.Common
{
    /// <summary>
    /// Get the description string from Resources (Translated)
    /// </summary>
    public class TranslatableDescriptionAttribute : DescriptionAttribute
    {
        // Constructor
        public TranslatableDescriptionAttribute(string key)
            : base(
                TranslateAttribute(key))
        {
        }
        public static string TranslateAttribute(string key)
        {
            // The lookup tries the current culture first, then a lookup without a culture, and
            // falls back to the key itself if both throw. A key with no resource does not throw,
            // so the description is then null.
            try
            {
                return Resources.ResourceManager.GetString(key, CultureInfo.CurrentCulture);
            }
            catch
            {
                try
                {
                    return Resources.ResourceManager.GetString(key);
                }
                catch
                {
                    return key;
                }
            }
        }
    }
}
