/*
 * Shows the customer wall as a list loaded from the view model. The constructor shows a loading
 * placeholder; OnInitializing fetches the first page of items and only then builds the real
 * layout, alerting on failure. Each row is an AlertsListItemCell. Tapping an "enroll" or "rank"
 * row whose Field2 is numeric opens that customer's page or rank list. While the page is visible
 * it listens for cells announcing they appeared, and loads more when the announced ID equals
 * ViewModel.LastID. The list and an empty-state layout share one area, and the WallItems count
 * decides which one shows.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

using Mobile.Core.Controls;
using Mobile.Core.ViewModels;
using Mobile.Core.Models;
using System.Threading.Tasks;
using Mobile.Core.Converters;

namespace Mobile.Core.Views
{
	public class AlertsListView : AuthenticatedContentPage<AlertsListViewModel>
	{
		public AlertsListView() :base()
		{
			this.Title = Mobile.Core.Resources.Labels.CustomerWall;

			this.Padding = 0;
            this.BackgroundColor = Color.White;

            this.Content = new LoadingLayout();
		}

		protected override async void OnInitializing()
		{
			base.OnInitializing();

			try {
                // The flag is false for this first load and true in the CellAppearing handler that
                // fetches later pages. If this call throws, the success step never runs and the
                // loading layout stays on screen.
                await ViewModel.GetCustomerWallItemsAsync (false);
                await OnInitializingSuccessAsync ();
			} catch (Exception ex) {
				ExceptionExtensions.LogWithAlert (this, ex, Mobile.Core.Resources.Labels.Error_LoadingListFailed);
			}
		}

		protected override async Task OnInitializingSuccessAsync()
		{
			var wrapper = new RelativeLayout {
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.StartAndExpand
			};

			var table = new ListView {
				HasUnevenRows = true,
				ItemTemplate = new DataTemplate(typeof(AlertsListItemCell))
			};

			// The binding goes by name, so the rows follow whatever list WallItems holds at any
			// time.
			table.SetBinding (ListView.ItemsSourceProperty, "WallItems");

			// handling events 
			table.ItemTapped += async (object sender, ItemTappedEventArgs e) => {
				var msg = e.Item as CustomerWallItem;
				if(msg!=null)
				{
					// Lowercasing lets "Enroll" and "enroll" match alike. Any other value
					// navigates nowhere, but the row is still de-selected below.
					string field1 = msg.Field1.ToLower();

					switch(field1)
					{
					case "enroll":
						int custID = 0;
						// A Field2 that is not an integer leaves custID at 0 and skips navigation.
						if(int.TryParse(msg.Field2,out custID))
							await App.Navigation.PushAsync(new CustomerView(custID));
						break;
					case "rank":
						// Field2 is the customer who advanced; their ranks are shown.
						int customerID = 0;
						if(int.TryParse(msg.Field2,out customerID))
							await App.Navigation.PushAsync(new RankListView(customerID,""));
						break;
					}
				}

				((ListView)sender).SelectedItem = null;	// de-select the row
			};

			// show bubble list if there are any items
			table.SetBinding(ListView.IsVisibleProperty, new Binding {
				Path = "WallItems",
				Converter = new ValueConverter<bool>(value =>
				{
					// Anything that is not a List<CustomerWallItem>, null included, hides the
					// list. With 3 items the list shows; with 0 it hides. The empty layout tests
					// Count==0, so until WallItems is set neither one is visible.
					var items = value as List<CustomerWallItem>;
					return items!=null ? items.Count>0 : false;
				})
			});

			wrapper.Children.Add (table,
				Constraint.Constant (0),
				Constraint.Constant (0),
				Constraint.RelativeToParent (parent => parent.Width),
				Constraint.RelativeToParent (parent => parent.Height)
			);

			// show no items found indicator if not wall items
			var emptyListLayout = new EmptyListLayout(Mobile.Core.Resources.Labels.NoCustomerWallItemsFound,"emptylist_alerts.png",imageSize:100);
			emptyListLayout.SetBinding(ListView.IsVisibleProperty, new Binding {
				Path = "WallItems",
				Converter = new ValueConverter<bool>(value => 
				{
					var items = value as List<CustomerWallItem>;
					return items!=null ? items.Count==0 : false;
				})
			});

			// The empty layout copies the table's frame, so it sits exactly where the list would
			// be.
			wrapper.Children.Add (emptyListLayout,
				Constraint.RelativeToView (table, (parent, sibling) => {
					return sibling.X;
				}),
				Constraint.RelativeToView (table, (parent, sibling) => {
					return sibling.Y;
				}),
				Constraint.RelativeToView (table, (parent, sibling) => {
					return sibling.Width;
				}),
				Constraint.RelativeToView (table, (parent, sibling) => {
					return sibling.Height;
				})
			);



			Content = wrapper;
		}

        /// <summary>
        /// Subscribing here and unsubscribing in OnDisappearing keeps paging active only while this
        /// page is on screen.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // handle infinite scroll cell appearing (add spinner to bottom of the list to indicate loading)
            MessagingCenter.Subscribe<AlertsListItemCell, int>(this, "CellAppearing", async (sender, id) =>
                {
                    // The next page loads when the last loaded row appears; once a page comes
                    // back short the view model unsubscribes this page.
                    if(id == ViewModel.LastID)
                    try {
                        // A failed later page raises an alert, and the rows already loaded stay in
                        // place.
                        await ViewModel.GetCustomerWallItemsAsync(true);
                    } catch (Exception ex) {
                        ExceptionExtensions.LogWithAlert (this, ex, Mobile.Core.Resources.Labels.Error_LoadingListFailed);
                    }
                });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            MessagingCenter.Unsubscribe<AlertsListItemCell, int>(this, "CellAppearing");
        }
	}
}
