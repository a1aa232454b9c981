/*
 * Displays a horizontally scrolling row of views, one for each item in a bound list, each built
 * from the shared item template. Setting ItemsSource moves the collection-change subscription from
 * the old collection to the new one and then rebuilds every child. Later change notifications
 * insert, remove or rebuild children in place. Each created view raises ItemCreated with that view
 * and its binding context. Dispose unsubscribes and drops the inner stack layout.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

using Xamarin.Forms;

using Style = Xamarin.Forms.Style;


namespace QuabeDex.Controls {

	public class HorizontalListView:ScrollView ,IDisposable
	{
		public new event RepeaterViewItemAddedEventHandler ItemCreated;
		public HorizontalListView()
		{
			base.Orientation = ScrollOrientation.Horizontal;
			// The stack layout is the scroll view's only content and holds every generated child;
			// Childrens exposes its list directly.
			_RootLayout = new StackLayout () { 
				Orientation = StackOrientation.Horizontal
			};
			base.Content = _RootLayout;
		}

		/// <summary>
		/// Changes go through ItemsChanged, which renders the new value only when it is an IList.
		/// </summary>
		public static readonly BindableProperty ItemsSourceProperty = 
			BindableProperty.Create("ItemsSource", 
				typeof(IList), 
				typeof(HorizontalListView), 
				default(IList), 
				BindingMode.OneWay, null, 
				new BindableProperty.BindingPropertyChangedDelegate(HorizontalListView.ItemsChanged));

		public IEnumerable ItemsSource {

			get { 
				return (IEnumerable)GetValue (ItemsSourceProperty); 
			}
			set { 
				SetValue (ItemsSourceProperty, value); 
			}
		}

		public static readonly BindableProperty ItemTemplateProperty = 
			BindableProperty.Create ("ItemTemplate",
				typeof(DataTemplate), 
				typeof(HorizontalListView), 
				default(DataTemplate), BindingMode.OneWay);

		public DataTemplate ItemTemplate {

			get { 
				return (DataTemplate)GetValue (ItemTemplateProperty); 
			}
			set { 
				SetValue (ItemTemplateProperty, value); 
			}
		}
		public  IList<View> Childrens {
			get {
				return _RootLayout.Children;
			}
		}
		static void ItemsChanged (BindableObject bindable, object oldValue, object newValue)
		{
			IList newObservableCollection;
			try
			{
				newObservableCollection = newValue as IList;
			}
			catch (Exception ex)
			{
				throw ex;
			}

			var repeaterView = (HorizontalListView)bindable;

			// If there was a previous collection then unsubscribe
			var oldObservableCollection = oldValue as INotifyCollectionChanged;
			if (oldObservableCollection != null)
			{
				oldObservableCollection.CollectionChanged -= repeaterView.OnItemsSourceCollectionChanged;
			}

			// Setup to detect changes for more items
			var newObservableCollection2 = newValue as INotifyCollectionChanged;
			if (newObservableCollection2 != null)
			{
				newObservableCollection2.CollectionChanged += repeaterView.OnItemsSourceCollectionChanged;
			}

			// Children are cleared before rebuilding, so a new source, or null, never leaves views
			// from the old source behind.
			repeaterView._RootLayout.Children.Clear();

			//render items
			if(newObservableCollection!=null)
				foreach (var item in newObservableCollection)
				{
					var newView = repeaterView.CreateChildViewFor(item);
					repeaterView._RootLayout.Children.Add(newView);

					repeaterView.OnItemCreated(newView);
				}

			// Layout is updated and invalidated once, after the whole batch of children has been
			// added rather than after each item.
			repeaterView.UpdateChildrenLayout();
			repeaterView.InvalidateLayout();

		}
		protected virtual void OnItemCreated(View view)
		{
			// Model is whatever binding context the new view carries after it is created.
			ItemCreated?.Invoke(this, new RepeaterViewItemAddedEventArgs(view, view.BindingContext));
		}

		void OnItemsSourceCollectionChanged (object sender, NotifyCollectionChangedEventArgs e)
		{
			var needsInvalidate = false;

			if (e.OldItems != null)
			{
				_RootLayout.Children.RemoveAt(e.OldStartingIndex);
				needsInvalidate = true;
			}

			if (e.NewItems != null)
			{
				for (int i = 0; i < e.NewItems.Count; i++)
				{
					var newItem = e.NewItems[i];
					var newView = CreateChildViewFor(newItem);
					// Offsetting by NewStartingIndex keeps source order: two items added at index
					// 3 land at children 3 and 4.
					_RootLayout.Children.Insert(i + e.NewStartingIndex, newView);

					OnItemCreated(newView);
				}
				needsInvalidate = true;
			}
			else
			{
				// With no new items, a Reset clears the row. Then, if the sender is an IList and
				// no children remain, every item it still holds is rebuilt from index 0, so a
				// reset collection of 3 items gets 3 fresh views.
				if (e.Action == NotifyCollectionChangedAction.Reset)
				{
					_RootLayout.Children.Clear();
					needsInvalidate = true;
				}
				var originSource = sender as IList;
				if(originSource != null && !_RootLayout.Children.Any())
				{
					for (int i = 0; i < originSource.Count; i++)
					{
						var newItem = originSource[i];
						var newView = CreateChildViewFor(newItem);
						_RootLayout.Children.Insert(i, newView);

						OnItemCreated(newView);
					}

					needsInvalidate = true;
				}
			}

			if(needsInvalidate)
			{
				UpdateChildrenLayout();
				InvalidateLayout();
			}
		}

		View CreateChildViewFor (object item)
		{
			// The one shared template gets each item as its binding context just before
			// CreateContent, so the item is in place while the view is built, and the next call
			// overwrites it.
			ItemTemplate.SetValue (BindableObject.BindingContextProperty, item);
			return (View)ItemTemplate.CreateContent ();
		}

		StackLayout _RootLayout;

		/// <summary>
		/// After this the layout is null, so setting the items again throws.
		/// </summary>
		public  void Dispose()
		{
			// Unsubscribing stops the source from calling back into this view after its layout is
			// gone.
			var observable = ItemsSource as INotifyCollectionChanged;
			if (observable != null)
				observable.CollectionChanged -= OnItemsSourceCollectionChanged;
			_RootLayout.Children.Clear ();
			_RootLayout = null;
		}
	}

	public class RepeaterViewItemAddedEventArgs : EventArgs {

		public RepeaterViewItemAddedEventArgs (View view, object model)
		{
			View = view;
			Model = model;
		}
		public View View { get; }
		public object Model { get; }
	}
}
