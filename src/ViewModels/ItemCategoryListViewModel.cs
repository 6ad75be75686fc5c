/*
 * Shows the item categories for the current shopping configuration and opens the item list of a
 * tapped category. The view calls GetListItemsAsync, which fills ListItems from the data service
 * using the configuration's CategoryID. Taps reach OnListItemTapped, which raises ListItemTapped.
 * The handler added in the constructor clears the row selection and pushes an ItemListView for the
 * tapped WebCategory.
 */
using Mobile.Core.Markets;
using Mobile.Core.Models;
using Mobile.Core.Repositories;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Threading.Tasks;
using Xamarin.Forms;
using Mobile.Core.Views;

namespace Mobile.Core.ViewModels
{
    public class ItemCategoryListViewModel : ShoppingViewModel<OrderSession>, IListViewViewModel
    {
        #region Fields
        private List<WebCategory> listItems;
        #endregion
        #region Properties
        public List<WebCategory> ListItems
        {
            get { return this.listItems; }
            set
            {
                if (this.listItems == value) return;
                this.listItems = value;
                this.OnPropertyChanged("ListItems");
            }
        }
        #endregion
        #region Constructor
        public ItemCategoryListViewModel()
        {
            RegisterEventHandlers();
        }
        #endregion

        #region Methods
        public void RegisterEventHandlers()
        {
            this.ListItemTapped += async (sender, e) =>
            {
                ((ListView)sender).SelectedItem = null;

                // Taps on anything other than a WebCategory are ignored. The selection was cleared
                // just above so the same row can be tapped again.
                var item = e.Item as WebCategory;
                if (item != null)
                {
                    await App.Navigation.PushAsync(new ItemListView(item));
                }
            };
        }
        #endregion
        #region Events
        public event EventHandler<ItemTappedEventArgs> ListItemTapped;
        public void OnListItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Does nothing when no handler is attached.
            if (ListItemTapped != null) { ListItemTapped(sender, e); }
        }
        #endregion

        #region Overridden Methods

        public DataTemplate GetListViewDataTemplate()
        {
            return new DataTemplate(typeof(ItemCategoryListItemCell));
        }

        protected async override Task ViewCartAsync()
        {
            // The master menu is closed before the cart page is pushed.
            App.MasterPage.IsPresented = false;
            await App.Navigation.PushAsync(new CartView());
        }

        public async Task GetListItemsAsync(bool isPagination = false)
        {
            this.IsBusy = true;

            try
            {
                var configuration = this.ShoppingContext.GetConfiguration();
                var categories = await App.DataService.GetItemCategoriesAsync(configuration.CategoryID);
                // ToList makes a new list, so the setter's reference check always counts it as a
                // change and raises PropertyChanged.
                this.ListItems = categories.ToList();
            }
            finally
            {
                this.IsBusy = false;
            }
        }
        #endregion
    }
}
