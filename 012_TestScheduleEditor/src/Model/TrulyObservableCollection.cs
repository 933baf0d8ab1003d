/*
 * An ObservableCollection that also raises CollectionChanged when any item it holds raises
 * PropertyChanged. It listens to its own CollectionChanged, hooking added items and unhooking
 * removed ones. An item property change is then reported to listeners as a Replace of that item at
 * its index.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace TestScheduleEditor.Model
{
	/// <summary>Adds ItemChanged event</summary>
	public sealed class TrulyObservableCollection<T> : ObservableCollection<T> where T : INotifyPropertyChanged
	{
		/// <summary>
		/// The handler is attached before any item is added, so items added by the copying
		/// constructor through this() are hooked too.
		/// </summary>
		public TrulyObservableCollection() : base() => CollectionChanged += FullObservableCollectionCollectionChanged;

		public TrulyObservableCollection(IEnumerable<T> pItems) : this()
		{
			foreach(var item in pItems)
			{
				this.Add(item);
			}//foreach
		}//ctor

		private void FullObservableCollectionCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.NewItems != null)
			{
				foreach (var item in e.NewItems)
					((INotifyPropertyChanged)item).PropertyChanged += ItemPropertyChanged;
			}//if

			if (e.OldItems != null)
			{
				foreach (var item in e.OldItems)
					((INotifyPropertyChanged)item).PropertyChanged -= ItemPropertyChanged;
			}//if
		}//FullObservableCollectionCollectionChanged

		private void ItemPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// The Replace uses the same object as both old and new item; IndexOf returns the first
			// match, so an item held twice reports its first index.
			var args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, sender, sender, this.IndexOf((T)sender));
			OnCollectionChanged(args);
		}//ItemPropertyChanged
	}//TrulyObservableCollection
}//TestScheduleEditor.Model
