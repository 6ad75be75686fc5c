/*
 * Shows the view model's orders in a pull-to-refresh list, opens an order's detail page on tap,
 * and fetches more orders when the cell whose identifier equals ViewModel.LastID reports that it
 * has appeared. The page starts with a loading placeholder. OnInitializing fetches the first
 * batch, then OnInitializingSuccessAsync replaces the content with a relative layout that stacks
 * the list, an empty-list message and a busy overlay over the same area, each shown or hidden by a
 * binding to the view model. OnAppearing adds the create toolbar item and the CellAppearing
 * subscription, and OnDisappearing removes both, so they are rebuilt each time the page returns.
 */
namespace Mobile.Core.Views {
	using System;
	using System.Collections.Generic;
	using System.Threading.Tasks;
	using Xamarin.Forms;
	using Mobile.Core;
	using Mobile.Core.Converters;
	using Mobile.Core.Helpers;
	using Mobile.Core.Models;
	using Mobile.Core.Resources;
	using Mobile.Core.Services;
	using Mobile.Core.ViewModels;

    public class OrderListView : AuthenticatedContentPage<OrderListViewModel> {
        public OrderListView () {

            Title = Labels.Orders;

	        // MAIN PAGE CONTENT
	        Content = new LoadingLayout ();
        }

	    /// <summary>
	    /// This is async void, so nothing awaits it and failures must be caught here; an error from
	    /// either the fetch or the layout build goes to OnInitializingError.
	    /// </summary>
	    protected override async void OnInitializing () {

            // Additional setup required during OnInitializing
            base.OnInitializing ();

	        try {
		        // The CellAppearing handler makes the same call with true to fetch further orders.
		        await ViewModel.GetOrdersAsync (false);
		        // The layout is built only after the fetch, so ItemsSource receives the loaded
		        // Orders collection.
		        await OnInitializingSuccessAsync ();
	        } catch (Exception exception) {
		        OnInitializingError (exception);
	        }
        }

	    protected override async Task OnInitializingSuccessAsync () {

		    var layout = new RelativeLayout {
			    HorizontalOptions = LayoutOptions.StartAndExpand,
			    VerticalOptions = LayoutOptions.StartAndExpand
		    };

		    var list = new ListView { // Primary content view
				HasUnevenRows = true,
			    ItemsSource = ViewModel.Orders,
			    ItemTemplate = new DataTemplate (typeof (OrderListItemCell)),
			    IsPullToRefreshEnabled = true
		    };

			// Items that are not OrderSummary are ignored, and a navigation error becomes an
			// alert; the selection is cleared in every case so the tapped row does not stay
			// highlighted.
			list.ItemTapped += async (sender, e) => {

				var order = e.Item as OrderSummary;

				if (order != null) {

					try {
						await App.Navigation.PushAsync (
							new OrderDetailView (order.OrderID)
						);
					} catch (Exception exception) {
						ExceptionExtensions.LogWithAlert (this, exception, Labels.Error_LoadingListFailed);
					}
				}

				(sender as ListView).SelectedItem = null;
			};

		    // EndRefresh sits after the try/catch so the pull-to-refresh spinner stops even when
		    // the refresh fails.
		    list.RefreshCommand = new Command (async () => {
				try {
					await ViewModel.RefreshDataAsync ();
				} catch (Exception exception) {
					ExceptionExtensions.LogWithAlert (this, exception, Labels.Error_LoadingListFailed);
				}
			    list.EndRefresh ();
		    });

		    // Display only when the order list is not empty.
		    list.SetBinding (IsVisibleProperty,
			    new Binding {
				    Path = "Orders",
				    Converter = new ValueConverter<bool> (
				    	(value) => value is List<OrderSummary> && (value as List<OrderSummary>).Count > 0
				    )
			    }
		    );

			// The list fills the whole parent, and the other two layers copy its frame.
			layout.Children.Add (list,
				Constraint.Constant (0),
				Constraint.Constant (0),
				Constraint.RelativeToParent (parent => parent.Width),
				Constraint.RelativeToParent (parent => parent.Height)
			);

		    // Secondary, hidden layout for empty messages
		    var emptyListLayout = new EmptyListLayout (
				Labels.NoOrdersFound, imageSource: "emptylist_orders.png"
		    );

		    // The empty layout gets the view model as its own context so its Orders binding
		    // resolves against it.
		    emptyListLayout.BindingContext = ViewModel;
		    // This is the complement of the list's visibility: shown only for a List<OrderSummary>
		    // with zero items. If Orders is null or of another type, both the list and this
		    // message are hidden.
		    emptyListLayout.SetBinding (IsVisibleProperty,
			    new Binding {
				    Path = "Orders",
				    Converter = new ValueConverter<bool> (
				    	(value) => value is List<OrderSummary> && (value as List<OrderSummary>).Count == 0
				    )
			    }
		    );

		    // Each constraint copies the list's X, Y, width and height, so the message sits
		    // exactly over the list.
		    layout.Children.Add (emptyListLayout,
			    Constraint.RelativeToView (list, (parent, sibling) => { return sibling.X; }),
			    Constraint.RelativeToView (list, (parent, sibling) => { return sibling.Y; }),
			    Constraint.RelativeToView (list, (parent, sibling) => { return sibling.Width; }),
			    Constraint.RelativeToView (list, (parent, sibling) => { return sibling.Height; })
		    );

		    // Secondary, hidden layout for active request (if exists)
		    var loadingLayout = new LoadingLayout {
				BindingContext = ViewModel
			};

		    // Added last, so the busy overlay draws above the list and the empty message while
		    // IsBusy is true.
		    loadingLayout.SetBinding (IsVisibleProperty, nameof (ViewModel.IsBusy));

		    layout.Children.Add (loadingLayout,
			    Constraint.RelativeToView (list, (parent, sibling) => { return sibling.X; }),
			    Constraint.RelativeToView (list, (parent, sibling) => { return sibling.Y; }),
			    Constraint.RelativeToView (list, (parent, sibling) => { return sibling.Width; }),
			    Constraint.RelativeToView (list, (parent, sibling) => { return sibling.Height; })
		    );

		    Content = layout;
	    }

	    protected override void OnAppearing () {

	        base.OnAppearing ();

	        // Build toolbar actions
	        var toolbarActionCreate = new ToolbarItem {
                Icon = "toolbar_add.png",
                Text = "Create a new order",
                Order = ToolbarItemOrder.Primary,
                BindingContext = ViewModel
            };
            // The command comes from AddOrderCommand on the view model, through the item's
            // BindingContext.
            toolbarActionCreate.Bind (MenuItem.CommandProperty, "AddOrderCommand");

            ToolbarItems.Add (toolbarActionCreate);

            // Each cell sends its DateTime identifier when it appears. Only a match with
            // ViewModel.LastID triggers GetOrdersAsync(true), and a fetch error is shown as an
            // alert.
            MessagingCenter.Subscribe<OrderListItemCell, DateTime>(this, "CellAppearing", async (sender, id) => {

                // Detects when the last cell has appeared to be used in a try to get
                // more data for infinite scroll.
                if (id == ViewModel.LastID) {

					try {
						await ViewModel.GetOrdersAsync (true);
					} catch (Exception exception) {
						ExceptionExtensions.LogWithAlert (this, exception, Labels.Error_LoadingListFailed);
					}
                }
            });
	    }

        protected override void OnDisappearing () {

	        base.OnDisappearing ();
            // Clearing and unsubscribing here keep the next OnAppearing from adding a second
            // toolbar item or a second handler. They also stop a hidden page from fetching more
            // orders.
            ToolbarItems.Clear ();
			MessagingCenter.Unsubscribe<OrderListItemCell, DateTime>(this, "CellAppearing");
        }
    }
}
