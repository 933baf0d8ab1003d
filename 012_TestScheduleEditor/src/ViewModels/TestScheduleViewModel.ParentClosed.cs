/*
 * Declares a delegate type nested in the partial view model, for handlers that take a sender and
 * event args.
 */
using Prism.Mvvm;
using System;
using TestSchedule.DTO;

namespace TestScheduleEditor.ViewModels
{
	public partial class TestScheduleViewModel : BindableBase
	{
		public delegate void OnParentClosed(object sender, EventArgs args);
	}//TestScheduleViewModel
}//TestScheduleEditor.ViewModels
