using System;

namespace TestScheduleEditor.ViewModels
{
    /// <summary>
    /// Interface IValidatableViewModel
    /// </summary>
    public interface IValidatableViewModel
    {
        /// <summary>
        /// Occurs when [is valid changed].
        /// </summary>
        event Action<object, EventArgs> IsValidChanged;
        /// <summary>
        /// Determines whether the specified reason is valid.
        /// </summary>
        /// <param name="reason">The reason.</param>
        /// <returns><c>true</c> if the specified reason is valid; otherwise, <c>false</c>.</returns>
        bool IsValid(out string reason);
    }
}
