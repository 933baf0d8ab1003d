using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace ClickScenarioEditor.ViewModels
{
    /// <summary>
    /// View model for a scenario step the editor cannot interpret; it only exposes turning the step
    /// on or off.
    /// </summary>
    public class UnsupportedActionViewModel : AssemblyObjectViewModel
    {
        public UnsupportedActionViewModel( string key, UnsupportedObject obj, System.Type type, 
            SdkExerciserAssembly assembly, PropertyChangedEventHandler changedEventHandler ) 
            : base( key, obj, type, assembly, changedEventHandler)
        {
            HasDisableProperty = true;
            IsDisabled = obj.Disabled;
            // After the flag changes, the stored object is updated first and then the
            // "UnsupportedAction" child is refreshed from it, so the shown text matches the saved
            // data.
            ItemDisabledChanged += ( sender, args ) =>
            {
                obj.SetDisabled( IsDisabled );
                var box = Children.OfType<AssemblyItemViewModel>().FirstOrDefault( item => item.Key == "UnsupportedAction" );
                if ( box != null )
                {
                    box.Value = obj.UnsupportedAction;
                }
            };
        }

        /// <summary>
        /// Saves straight from the stored object rather than from the children.
        /// </summary>
        public override JToken AsJToken(bool asValue = false) => ( (UnsupportedObject) Object ).GetJToken();
    }
}
