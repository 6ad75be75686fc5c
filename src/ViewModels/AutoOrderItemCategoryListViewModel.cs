/*
 * Lists product categories for building an auto order and opens the items of a category when it is
 * tapped. The view passes its ItemTapped event to OnListItemTapped, which runs the handler that
 * the constructor registers. GetListItemsAsync fills ListItems from the category in the shopping
 * configuration, and the cart action opens the auto-order cart.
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
	public class AutoOrderItemCategoryListViewModel : ShoppingViewModel<AutoOrderSession>, IListViewViewModel
	{
		private List<WebCategory> _listItems;
		public AutoOrderItemCategoryListViewModel()
		{
			RegisterEventHandlers();
		}

		public List<WebCategory> ListItems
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

		public void RegisterEventHandlers()
		{
			// Clearing SelectedItem removes the row highlight and lets the same category be tapped
			// again. Taps on anything other than a WebCategory are ignored.
			ListItemTapped += async (sender, e) =>
			{
				((ListView)sender).SelectedItem = null;

				var item = e.Item as WebCategory;
				if (item != null)
				{
					await App.Navigation.PushAsync(new AutoOrderItemListView(item));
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
			return new DataTemplate(typeof(ItemCategoryListItemCell));
		}

		protected override async Task ViewCartAsync()
		{
			await App.Navigation.PushAsync(new AutoOrderCartView());
		}

		/// <summary>
		/// Each call replaces ListItems with the categories returned for the configuration's
		/// CategoryID. IsBusy is cleared even when the request throws.
		/// </summary>
		public async Task GetListItemsAsync(bool isPagination = false)
		{
            IsBusy = true;
            try
            {
                var orderConfiguration = ShoppingContext.GetConfiguration();
                var response = await App.DataService.GetItemCategoriesAsync(orderConfiguration.CategoryID);
                ListItems = response.ToList();
            }
            finally
            {
                IsBusy = false;
            }
		}
	}
}
