/*
 * Lists the items in one WebCategory and opens the detail page of a tapped item. WebCategory must
 * be set before GetListItemsAsync runs, because its WebCategoryID selects which item summaries the
 * data service returns. The result replaces ListItems with a new list. Taps come in through
 * OnListItemTapped to the ListItemTapped handler added in the constructor. That handler clears the
 * row selection and pushes an ItemView built from the tapped item's ItemID.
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
    public class ItemListViewModel : ShoppingViewModel<OrderSession>, IListViewViewModel
    {
        #region Fields
        private List<ItemSummary> listItems;

        private WebCategory webCategory;
        #endregion
        #region Properties
        public List<ItemSummary> ListItems
        {
            get { return this.listItems; }
            set
            {
                if (this.listItems == value) return;
                this.listItems = value;
                this.OnPropertyChanged("ListItems");
            }
        }

        public WebCategory WebCategory
        {
            get { return this.webCategory; }
            set
            {
                if (this.webCategory == value) return;
                this.webCategory = value;
                this.OnPropertyChanged("WebCategory");
            }
        }
        #endregion
        #region Constructor
        public ItemListViewModel()
        {
            // Starts with an empty list so ListItems is not null before the first load.
            this.ListItems = new List<ItemSummary>();
            
            RegisterEventHandlers();
        }
        #endregion

        #region Methods
        public void RegisterEventHandlers()
        {
            this.ListItemTapped += async (sender, e) =>
            {
                ((ListView)sender).SelectedItem = null;

                // Taps on anything other than an ItemSummary are ignored. Only the ItemID is
                // passed to the detail page.
                var item = e.Item as ItemSummary;
                if (item != null)
                {
                    await App.Navigation.PushAsync(new ItemView(item.ItemID));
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
            return new DataTemplate(typeof(ItemListItemCell));
        }

        protected async override Task ViewCartAsync()
        {
            // Unlike the category list, this pushes the cart without closing the master menu
            // first.
            await App.Navigation.PushAsync(new CartView());
        }

        public async Task GetListItemsAsync()
        {
            this.IsBusy = true;

            try
            {
                // Throws NullReferenceException if WebCategory was never set. The finally block
                // still resets IsBusy.
                var itemSummaries = await App.DataService.GetItemSummariesAsync(this.WebCategory.WebCategoryID);
                this.ListItems = itemSummaries.ToList();
            }
            finally
            {
                this.IsBusy = false;
            }
        }
        #endregion
    }
}
