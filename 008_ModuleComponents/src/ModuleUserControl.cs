using System;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using JetBrains.Annotations;

namespace ModuleComponents
{

    /// <summary>
    /// Base class for the module specific user control
    /// </summary>
    public class ModuleUserControl : UserControl, INotifyPropertyChanged
    {

        /// <summary>
        /// Dependency property for the Title.
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(ModuleUserControl), new PropertyMetadata(null));

        /// <summary>
        /// Dependency property for the Tooltip.
        /// </summary>
        public static readonly DependencyProperty TooltipProperty =
            DependencyProperty.Register("Tooltip", typeof(string), typeof(ModuleUserControl), new PropertyMetadata(null));

        /// <summary>
        /// Dependency property for the Icon
        /// </summary>
        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register("Icon", typeof(ImageSource), typeof(ModuleUserControl), new PropertyMetadata(null));


        /// <summary>
        /// Gets or sets the title that is displayed as the Tab header in the dock view
        /// </summary>
        public string Title
        {
            // When WPF sets a value from a binding, style or XAML, it calls SetValue directly and
            // skips these wrappers. PropertyChanged therefore fires only for assignments made in
            // code.
            get { return (string)GetValue(TitleProperty); }
            set
            {
                SetValue(TitleProperty, value);
                // Raised on every assignment, even when the new value equals the old one.
                OnPropertyChanged(nameof(Title));
            }
        }


        /// <summary>
        /// Gets or sets the tooltip
        /// </summary>
        public string Tooltip
        {
            get { return (string)GetValue(TooltipProperty); }
            set
            {
                SetValue(TooltipProperty, value);
                OnPropertyChanged(nameof(Tooltip));
            }
        }


        /// <summary>
        /// Gets or sets the tab page icon
        /// </summary>
        public ImageSource Icon
        {
            get { return (ImageSource)GetValue(IconProperty); }
            set 
            {
                SetValue(IconProperty, value);
                OnPropertyChanged(nameof(Icon));
            }
        }


        /// <summary>
        /// Occurs when the control is closing.
        /// </summary>
        public event System.ComponentModel.CancelEventHandler Closing;

        /// <summary>
        /// Raises the <see cref="Closing" /> event.
        /// </summary>
        /// <param name="sender">Object that sends the event</param>
        /// <param name="args">Event arguments that allow the closing to be cancelled</param>
        public virtual void OnClosing(object sender, CancelEventArgs args)
        {
            // All handlers share one args object and run in subscription order. Any of them may
            // set Cancel, and a later one can clear it again. The caller decides by checking
            // args.Cancel afterwards.
            if (Closing != null)
            {
                Closing(sender, args);
            }
        }

        /// <summary>
        /// Occurs when the control has been closed.
        /// </summary>
        public event System.EventHandler Closed;

        /// <summary>
        /// Executes the Closed event.
        /// </summary>
        /// <param name="sender">Object that sends the event</param>
        /// <param name="args">Event arguments</param>
        public void OnClosed(object sender, EventArgs args)
        {
            // Raised after the control has closed, so unlike Closing it offers no way to cancel.
            if (Closed != null)
            {
                Closed(sender, args);
            }
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// Executes the PropertyChanged event.
        /// </summary>
        /// <param name="propertyName">Name of property (filled in automatically by the compiler)</param>
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The delegate is copied first so the null check and the call use the same list. A
            // handler removed on another thread in between then cannot cause a
            // NullReferenceException.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
