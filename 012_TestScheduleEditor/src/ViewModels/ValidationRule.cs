using System;

namespace TestScheduleEditor.ViewModels
{
	/// <summary>Helper object capturing a function that returns true when the object is in a valid state</summary>
	public class ValidationRule
	{
		public string PropertyName { get; private set; }
		public Func<bool> Check { get; private set; }
		public string ErrorMessage { get; private set; }

		public ValidationRule(string propertyName, Func<bool> check, string errorMessage)
		{
			PropertyName = propertyName;
			Check = check;
			ErrorMessage = errorMessage;
		}
	}//ValidationRule
}//TestScheduleEditor.ViewModels
