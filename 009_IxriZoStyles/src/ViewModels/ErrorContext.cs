using System.Collections.Generic;
using System.Linq;

namespace IxriZo.Styles.ViewModels
{
    /// <summary>
    /// A validation error of one named field.
    /// </summary>
    public class Error
    {
        public Error(string name, string message)
        {
            Name = name;
            Message = message;
        }

        public string Name { get; }

        public string Message { get; }

        public override string ToString() => Message;
    }

    /// <summary>
    /// The validation errors of a view model, looked up by field name for the error converters.
    /// </summary>
    public class ErrorContext : List<Error>
    {
        /// <summary>True when the named field has an error.</summary>
        public bool Exists(string name) => this.Any(e => e.Name == name);

        /// <summary>The message of the named field's first error, or an empty string.</summary>
        public string Get(string name) => this.FirstOrDefault(e => e.Name == name)?.Message ?? string.Empty;
    }
}
