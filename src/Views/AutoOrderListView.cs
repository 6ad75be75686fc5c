/*
 * Shows a page listing auto orders: it starts with a loading placeholder, asks the view model for
 * the orders, then builds a layout in which the list, an empty-list message and a loading overlay
 * share one area, each shown or hidden by bindings to the view model. Tapping a row opens that
 * order's detail page. An add button is put on the toolbar each time the page appears and cleared
 * when it disappears.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using Mobile.Core.Controls;
using Mobile.Core.Converters;
using Mobile.Core.Models;
using Mobile.Core.ViewModels;
using Mobile.Core.Resources;
using Xamarin.Forms;

namespace Mobile.Core.Views
{
	public class AutoOrderListView : AuthenticatedContentPage<AutoOrderListViewModel>
	{
		public AutoOrderListView() : base ()
		{
			Title = Labels.AutoOrders;
			// Placeholder until OnInitializingSuccessAsync replaces Content with the real layout.
			Content = new LoadingLayout();
		}

		/// <summary>
		/// Being async void, nothing awaits this, so failures from the fetch or the layout build
		/// are caught here and passed to OnInitializingError.
		/// </summary>
		protected override async void OnInitializing()
		{
			base.OnInitializing();

			try
			{
				await ViewModel.GetAutoOrdersAsync(false);
				await OnInitializingSuccessAsync();
			}
			catch (Exception e)
			{
				OnInitializingError(e);
			}
		}

		protected override async Task OnInitializingSuccessAsync()
		{
			var relativeLayout = new RelativeLayout
				{
					HorizontalOptions = LayoutOptions.StartAndExpand,
					VerticalOptions = LayoutOptions.StartAndExpand
				};

			var listView = new ListView
				{
					HasUnevenRows = true,
					ItemsSource = ViewModel.AutoOrders,
					ItemTemplate = new DataTemplate(typeof(AutoOrderListItemCell))
				};

			// Taps on items that are not AutoOrderSummary are ignored, and the selection is
			// cleared afterwards so the same row can be tapped again.
			listView.ItemTapped += async (sender, e) =>
				{
					var selection = e.Item as AutoOrderSummary;
					if (selection != null)
					{
						await App.Navigation.PushAsync(new AutoOrderDetailView(selection.AutoOrderID));
					}

					((ListView)sender).SelectedItem = null;
				};

			// Shown only for a non-empty list; null or an empty list hides it.
			listView.SetBinding(IsVisibleProperty, new Binding
				{ Path = "AutoOrders", Converter = new ValueConverter<bool>(value => (value as IList) != null && (value as IList).Count > 0) });

			relativeLayout.Children.Add(listView,
				Constraint.Constant(0), Constraint.Constant(0),
				Constraint.RelativeToParent(parent => { return parent.Width; }),
				Constraint.RelativeToParent(parent => { return parent.Height; }));

			var emptyListLayout = new EmptyListLayout(Labels.NoAutoOrdersFound, "emptylist_autoships.png",
				                      false, 100)
			{
				BindingContext = ViewModel
			};
			// Shown only for a non-null, empty list, so while AutoOrders is null neither the list
			// nor this message is visible.
			emptyListLayout.SetBinding(IsVisibleProperty, new Binding
				{
					Path = "AutoOrders",
					Converter = new ValueConverter<bool>(value => (value as IList) != null && (value as IList).Count == 0),
				});

			// Takes the list's frame, so the message sits exactly over the list area.
			relativeLayout.Children.Add(emptyListLayout,
				Constraint.RelativeToView(listView, (parent, sibling) => { return sibling.X; }),
				Constraint.RelativeToView(listView, (parent, sibling) => { return sibling.Y; }),
				Constraint.RelativeToView(listView, (parent, sibling) => { return sibling.Width; }),
				Constraint.RelativeToView(listView, (parent, sibling) => { return sibling.Height; }));

			// Added last, so it draws above the list and message while IsBusy is true.
			var loadingLayout = new LoadingLayout().Bind(IsVisibleProperty, "IsBusy");
			relativeLayout.Children.Add(loadingLayout,
				Constraint.RelativeToView(listView, (parent, sibling) => { return sibling.X; }),
				Constraint.RelativeToView(listView, (parent, sibling) => { return sibling.Y; }),
				Constraint.RelativeToView(listView, (parent, sibling) => { return sibling.Width; }),
				Constraint.RelativeToView(listView, (parent, sibling) => { return sibling.Height; }));

			Content = relativeLayout;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			var addToolbarItem = new ToolbarItem
				{
					Icon = "toolbar_add.png",
					Text = "Create a new autoship",
					Order = ToolbarItemOrder.Primary,
					BindingContext = ViewModel
				}.Bind(MenuItem.CommandProperty, "AddAutoshipCommand");
			// Added on every appearance; OnDisappearing clears the items so they don't pile up.
			ToolbarItems.Add(addToolbarItem);
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();

			ToolbarItems.Clear();
		}
	}
}
