/*
 * Base view model that wraps one object together with its key, type, owning assembly and
 * description. Every settable property raises PropertyChanged so that bound views refresh.
 * Subclasses supply the JSON form through AsJToken.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using ClickScenarioEditor.Annotations;

namespace ClickScenarioEditor.Abstractions
{
	// ReSharper disable once InconsistentNaming
	public abstract class AbstractAssemblyViewModel : INotifyPropertyChanged
	{
		public readonly SdkExerciserAssembly Assembly;
		public readonly Type Type;
		private string _description;
		private string _key;
		private object _object;

		#region Constructors
		protected AbstractAssemblyViewModel(string key, object obj, System.Type type, SdkExerciserAssembly assembly, PropertyChangedEventHandler changedEventHandler, string description)
		{
			Key = key;
			Object = obj;
			Type = type;
			Assembly = assembly;
			Description = description;
			// The handler is subscribed only after the properties are set, so it receives none of
			// the constructor's notifications.
			PropertyChanged += changedEventHandler;
		}
		#endregion
		public string Key
		{
			get { return _key; }
			set
			{
				// This raises the event even when the value is unchanged, unlike Object.
				_key = value;
				OnPropertyChanged();
			}
		}
		public PropertyChangedEventHandler PropertyChangedEventHandler
		{
			set
			{
				// Assignment replaces every existing subscriber, including the constructor's,
				// rather than adding one. The new handler then gets a notification named
				// PropertyChangedEventHandler.
				PropertyChanged = value;
				OnPropertyChanged();
			}
		}
		public object Object
		{
			get { return _object; }
			set
			{
				// Views write back the value they were bound to; that is no change.
				if (Equals(_object, value)) return;
				_object = value;
				OnPropertyChanged();
			}
		}
		public string Description
		{
			get { return _description; }
			private set
			{
				_description = value;
				OnPropertyChanged();
			}
		}
		public abstract Newtonsoft.Json.Linq.JToken AsJToken(bool asValue = false);

		#region INotifyPropertyChanged
		public event PropertyChangedEventHandler PropertyChanged;

		[NotifyPropertyChangedInvocator]
		public void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion
	}
}
