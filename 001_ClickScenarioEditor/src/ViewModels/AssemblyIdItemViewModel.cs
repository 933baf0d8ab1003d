using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace ClickScenarioEditor.ViewModels
{
    /// <summary>
    /// A "Name" field that holds an id of the app: a sheet id for fields flagged HasSheetId,
    /// otherwise the id of an object on the sheet that the scenario has changed to before this
    /// item (ParentSheetId). Ids lists the choices from the app structure fetched by Connect.
    /// </summary>
    public class AssemblyIdItemViewModel : AssemblyItemViewModel
    {
        private string _parentSheetId;

        public AssemblyIdItemViewModel(string key, object obj, Type type, SdkExerciserAssembly assembly,
            PropertyChangedEventHandler changedEventHandler, string description, GuiFlags guiFlags = null)
            : base(key, obj, type, assembly, changedEventHandler, description, true, guiFlags)
        {
        }

        public string ParentSheetId
        {
            get { return _parentSheetId; }
            set
            {
                _parentSheetId = value;
                OnPropertyChanged(nameof(Ids));
            }
        }

        public IEnumerable<object> Ids
        {
            get
            {
                var sheets = Assembly?.Sheets;
                if (sheets == null) return new object[0];
                if (Flags.HasSheetId) return sheets.ToList<object>();
                var sheet = sheets.FirstOrDefault(s => s.Id == ParentSheetId);
                return sheet?.Children?.ToList<object>() ?? new List<object>();
            }
        }
    }
}
