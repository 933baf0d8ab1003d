/*
 * Code-behind for the About dialog. After loading the XAML it sets the window icon and logo from
 * ResourceHelper, shows the entry assembly's version, and fills the description from Readme.txt.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using ModuleComponents.Helpers;

namespace Tools.Views
{
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About
    {
        public About()
        {
            InitializeComponent();
            Icon = ResourceHelper.GetBitmapFrame( ResourceHelper.IconImageEnum.Tools);
            Version.Content = Assembly.GetEntryAssembly().GetName().Version.ToString();
            AboutLogo.Source = ResourceHelper.GetBitmapFrame( ResourceHelper.IconImageEnum.AboutLogo );
            try
            {
                // The relative path resolves against the current directory; only a missing file is
                // replaced by a message, and other read errors propagate out of the constructor.
                Description.Text = File.ReadAllText( "Readme.txt" );
            }
            catch (FileNotFoundException)
            {
                Description.Text = "Readme.txt seems to be missing!";
            }
        }

        public About( Window parent ) : this()
        {
            // Runs after the parameterless constructor has built the window.
            Owner = parent;
        }

        private void Icon_OnLoaded( object sender, RoutedEventArgs e )
        {
            ResourceHelper.FixWin8Bug( AboutLogo );
        }
    }
}
