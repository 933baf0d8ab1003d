using Prism.Mvvm;

namespace TestScheduleEditor.Model
{
    /// <summary>
    /// Class TaskDependency.
    /// Implements the <see cref="Prism.Mvvm.BindableBase" />
    /// </summary>
    /// <seealso cref="Prism.Mvvm.BindableBase" />
    public partial class TaskDependency : BindableBase
    {
        /// <summary>
        /// The identifier
        /// </summary>
        private int _id;
        /// <summary>
        /// The name
        /// </summary>
        private string _name;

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
