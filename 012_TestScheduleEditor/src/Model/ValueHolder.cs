using System;
using Prism.Mvvm;

namespace TestScheduleEditor.Model
{
    /// <summary>
    /// One cell of an editor row (bound as X.Value): reads and writes the task DTO member it stands
    /// for, so Save and Find/Replace see the edited value.
    /// </summary>
    public class ValueHolder : BindableBase
    {
        private readonly Func<object> _getValue;
        private readonly Action<object> _setValue;

        public ValueHolder(Func<object> getValue, Action<object> setValue)
        {
            _getValue = getValue;
            _setValue = setValue;
        }

        public object Value
        {
            get { return _getValue(); }
            set
            {
                _setValue(value);
                OnPropertyChanged(nameof(Value));
            }
        }
    }
}
