using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace TestScheduleEditor.ViewModels
{
	/// <summary>
	/// Base view model helper for objects using validation controls.<br/>
	/// The individual view models are responsible for defining their own sets of ValidationRule.<br/>
	/// Clients of the view models are responsible for using the rules in interpreting validity.
	/// </summary>
	/// <remarks>Subclassers: Calling OnPropertyChanged with an empty string or null will bypass checking rules</remarks>
	public abstract class ValidatableViewModel : BindableBase, IValidatableViewModel, IDataErrorInfo
	{
		/// <summary>Add rule to specified property name</summary>
		/// <param name="propertyName">name of property to apply rule</param>
		/// <param name="rule">rule to check for validation</param>
		protected void AddRule(string propertyName, ValidationRule rule)
		{
			// Multiple rules per property are kept in the order they were added; this order
			// decides which error message is reported first.
			if (Rules.ContainsKey(propertyName))
			{
				Rules[propertyName].Add(rule);
			}//if
			else
			{
				Rules[propertyName] = new List<ValidationRule>() { rule };
			}//else
		}//AddRule

		/// <summary>Raised when is-value changed</summary>
		public event Action<object, EventArgs> IsValidChanged = (s, e) => { };
		/// <summary>Raises IsValidChanged</summary>
		public virtual void OnIsValidChanged(object sender, EventArgs args) => IsValidChanged(sender, args);

		/// <summary>Checks all rules and returns false with the message of the first rule that fails</summary>
		public virtual bool IsValid(out string reason)
		{
			// On success reason stays empty. Otherwise it holds only the first failing rule's
			// message, in dictionary and insertion order.
			reason = String.Empty;
			var isValid = true;
			foreach (var rule in Rules.Values.SelectMany(s => s))
			{
				isValid = rule.Check();
				if (!isValid)
				{
					reason = rule.ErrorMessage;
					break;
				}
			}//foreach
			return isValid;
		}//IsValid

		#region IDataErrorInfo

		/// <summary>when asked for a property name, this method checks the view model validation and returns a message if its in error</summary>
		/// <param name="columnName">PropertyName that frameework raised property changed for</param>
		/// <returns>error message if validation fails</returns>
		public string this[string columnName]
		{
			get
			{
				// If we don't have a rule for the column, assume its valid
				if (!Rules.ContainsKey(columnName))
					return String.Empty;

				// otherwise check rules to see if we're invalid
				foreach (var rule in Rules[columnName])
				{
					if (!rule.Check())
					{
						// Each binding lookup raises IsValidChanged, whether the result is valid
						// or not, so listeners can recompute overall validity.
						IsValidChanged(this, EventArgs.Empty);
						return rule.ErrorMessage;
					}//if
				}//foreach

				// if we are here, we are valid
				IsValidChanged(this, EventArgs.Empty);
				return String.Empty;
			}//get
		}//this

		/// <summary>Error status for the entire object</summary>
		public string Error
		{
			get
			{
				string reason;
				IsValid(out reason);
				return reason;
			}//get
		}//Error

		#endregion IDataErrorInfo

		/// <summary>
		/// Keyed by property name, which must match the name WPF passes to the indexer, or the rule
		/// is never shown on a control.
		/// </summary>
		protected Dictionary<string, List<ValidationRule>> Rules = new Dictionary<string, List<ValidationRule>>();
	}//ValidatableViewModel
}//TestScheduleEditor.ViewModels
