using System.Windows.Controls;

namespace IxriZo.Styles.Controls
{
    /// <summary>
    /// The toolbar button of the module views; it looks and acts as a Button.
    /// </summary>
    public class IconButton : Button
    {
    }
}
