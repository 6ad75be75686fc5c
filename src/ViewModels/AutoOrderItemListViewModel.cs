/*
 * Lists the item summaries in one web category for an auto order and opens an item's page when it
 * is tapped. WebCategory must be set before GetListItemsAsync, which reads its ID. The constructor
 * starts ListItems as an empty list so the list can bind before data arrives, and it registers the
 * tap handler that OnListItemTapped invokes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Mobile.Core.Controls;
using Mobile.Core.Models;
using Mobile.Core.Views;
using Xamarin.Forms;

namespace Mobile.Core.ViewModels
{
	public class AutoOrderItemListViewModel : ShoppingViewModel<AutoOrderSession>, IListViewViewModel
	{
		private List<ItemSummary> _listItems;
		private WebCategory _webCategory;
		public AutoOrderItemListViewModel()
		{
			ListItems = new List<ItemSummary>();
			RegisterEventHandlers();
		}

		public List<ItemSummary> ListItems
		{
			get { return _listItems; }
			set
			{
				if (_listItems == value)
					return;

				_listItems = value;
				OnPropertyChanged("ListItems");
			}
		}

		public WebCategory WebCategory
		{
			get { return _webCategory; }
			set
			{
				if (_webCategory == value)
					return;

				_webCategory = value;
				OnPropertyChanged("WebCategory");
			}
		}

		public void RegisterEventHandlers()
		{
			// Clearing SelectedItem removes the highlight so the same row can be tapped again. The
			// item page is opened by ItemID.
			ListItemTapped += async (sender, e) =>
			{
				((ListView)sender).SelectedItem = null;

				var item = e.Item as ItemSummary;
				if (item != null)
				{
					await App.Navigation.PushAsync(new AutoOrderItemView(item.ItemID));
				}
			};
		}

		public event EventHandler<ItemTappedEventArgs> ListItemTapped;
		public void OnListItemTapped(object sender, ItemTappedEventArgs e)
		{
			if (ListItemTapped != null)
				ListItemTapped(sender, e);
		}

		public DataTemplate GetListViewDataTemplate()
		{
			return new DataTemplate(typeof(AutoOrderItemListItemCell));
		}

		/// <summary>
		/// The cart action opens the auto-order cart, the same page the category list uses.
		/// </summary>
		protected override async Task ViewCartAsync()
		{
			await App.Navigation.PushAsync(new AutoOrderCartView());
		}

		/// <summary>
		/// Replaces ListItems with the summaries of the category. IsBusy is reset in the finally
		/// block, so a failed request still clears the indicator while the exception passes to the
		/// caller.
		/// </summary>
		public async Task GetListItemsAsync()
		{
			IsBusy = true;

            try
            {
                var response = await App.DataService.GetItemSummariesAsync(WebCategory.WebCategoryID);
                ListItems = response.ToList();
            }
            finally
            {
                IsBusy = false;
            }
		}
	}
}
