using Microsoft.Practices.Prism.Mvvm;

namespace TestScheduleEditor.Model
{
    /// <summary>
    /// Class TaskDependency.
    /// Implements the <see cref="Microsoft.Practices.Prism.Mvvm.BindableBase" />
    /// </summary>
    /// <seealso cref="Microsoft.Practices.Prism.Mvvm.BindableBase" />
    public class TaskDependency : BindableBase
    {
        /// <summary>
        /// The is selected
        /// </summary>
        private bool _isSelected = false;
        /// <summary>
        /// The identifier
        /// </summary>
        private int _id;
        /// <summary>
        /// The name
        /// </summary>
        private string _name;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is selected.
        /// </summary>
        /// <value><c>true</c> if this instance is selected; otherwise, <c>false</c>.</value>
        public bool IsSelected
        {
            get
            {
                return this._isSelected;
            }
            set
            {
                // Raising the change notice only on a real change keeps a two-way bound checkbox
                // from re-firing bindings, such as the all-selected converter, when it writes back
                // the same value.
                if (value != this._isSelected)
                {
                    this._isSelected = value;
                    OnPropertyChanged(() => this.IsSelected);
                }
            }
        }

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        public int Id
        {
            get
            {
                return this._id;
            }
            set
            {
                // The identifier is compared by value, so reassigning the same number raises no
                // notice.
                if (value != this._id)
                {
                    this._id = value;
                    OnPropertyChanged(() => this.Id);
                }
            }
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get
            {
                return this._name;
            }
            set
            {
                // String inequality here compares contents, so assigning an equal string raises no
                // notice; null and a non-null string differ and do raise it.
                if (value != this._name)
                {
                    this._name = value;
                    OnPropertyChanged(() => this.Name);
                }
            }
        }
    }
}
