using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using ModuleComponents.Properties;

namespace ModuleComponents.Helpers
{
    /// <summary>
    /// Gives the modules the images and cursors kept in this assembly's resources.
    /// </summary>
    public static class ResourceHelper
    {
        public enum IconImageEnum
        {
            AboutLogo,
            Connect,
            Cs,
            Custom,
            Dialog_Warn,
            Editor,
            Help,
            LoadStructure,
            New,
            NewIcon,
            NewScenario,
            Open,
            Question,
            SaveStructure,
            Scenario,
            ScenarioEditor,
            ScriptingIcon,
            Settings,
            Tools
        }

        public enum CursorEnum
        {
            EditorHand
        }

        /// <summary>
        /// The resource each icon is drawn from.
        /// </summary>
        private static readonly Dictionary<IconImageEnum, string> IconResources = new Dictionary<IconImageEnum, string>
        {
            { IconImageEnum.AboutLogo, nameof(Resources.IxriZoIcon) },
            { IconImageEnum.Connect, nameof(Resources.sense_16) },
            { IconImageEnum.Cs, nameof(Resources.Editor_16) },
            { IconImageEnum.Custom, nameof(Resources.AppStructure_16) },
            { IconImageEnum.Dialog_Warn, nameof(Resources.Warning_64) },
            { IconImageEnum.Editor, nameof(Resources.Editor_16) },
            { IconImageEnum.Help, nameof(Resources.IxriZoIcon) },
            { IconImageEnum.LoadStructure, nameof(Resources.Open_16) },
            { IconImageEnum.New, nameof(Resources.New_16) },
            { IconImageEnum.NewIcon, nameof(Resources.Executor_32) },
            { IconImageEnum.NewScenario, nameof(Resources.New_16) },
            { IconImageEnum.Open, nameof(Resources.Open_16) },
            { IconImageEnum.Question, nameof(Resources.Warning) },
            { IconImageEnum.SaveStructure, nameof(Resources.Save_16) },
            { IconImageEnum.Scenario, nameof(Resources.AppStructure_16) },
            { IconImageEnum.ScenarioEditor, nameof(Resources.Editor_32) },
            { IconImageEnum.ScriptingIcon, nameof(Resources.Executor_16) },
            { IconImageEnum.Settings, nameof(Resources.IxriZoIcon) },
            { IconImageEnum.Tools, nameof(Resources.IxriZoIcon) }
        };

        /// <summary>
        /// The icon as a WPF image, for Image.Source and window icons.
        /// </summary>
        public static BitmapFrame GetBitmapFrame(IconImageEnum icon)
        {
            var resource = Resources.ResourceManager.GetObject(IconResources[icon], Resources.Culture);
            var bitmap = resource as System.Drawing.Bitmap ?? ((System.Drawing.Icon)resource).ToBitmap();
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                stream.Position = 0;
                return BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            }
        }

        /// <summary>
        /// The closed hand cursor, shown while an item is dragged.
        /// </summary>
        public static Cursor GetCursor()
        {
            return new Cursor(new MemoryStream(Resources.closedhand));
        }

        /// <summary>
        /// The open hand cursor for EditorHand, shown over an item that can be dragged.
        /// </summary>
        public static Cursor GetCursor(CursorEnum cursor)
        {
            return new Cursor(new MemoryStream(Resources.openhand));
        }

        /// <summary>
        /// Shows the image at the pixel size of its bitmap, so a bitmap saved at another DPI is not
        /// scaled (and blurred) in menus.
        /// </summary>
        public static void FixWin8Bug(Image image)
        {
            var source = image?.Source as BitmapSource;
            if (source == null)
                return;
            image.Width = source.PixelWidth;
            image.Height = source.PixelHeight;
        }
    }
}
