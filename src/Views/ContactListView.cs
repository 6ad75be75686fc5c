/*
 * Shows a searchable list of contacts backed by ContactListViewModel, which is the binding context
 * for both the list and the Done toolbar command. The constructor hands the lead set to the view
 * model and shows a loading layout. OnInitializing then loads the contacts and, whether or not
 * loading fails, replaces that layout with a search bar, a separator and the list. Tapped items go
 * to the view model's TapCommand. The search button filters with lowercased text, and clearing the
 * text resets the filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mobile.Core.Services;
using Mobile.Core.ViewModels;
using Xamarin.Forms;

namespace Mobile.Core.Views
{
    public class ContactListView : AuthenticatedContentPage
    {
        ContactListViewModel _viewModel;
        ContactListViewModel ViewModel => _viewModel ?? (_viewModel = new ContactListViewModel());

        /// <summary>
        /// The lead set goes straight to the view model; the parameterless constructor passes an
        /// empty set.
        /// </summary>
        public ContactListView(HashSet<string> uniqueLeads)
        {
            _viewModel = new ContactListViewModel(uniqueLeads);
            Title = Mobile.Core.Resources.Labels.Contacts;
            Padding = 0;
            BackgroundColor = Color.White;
            // The "Contacts" and "DoneCommand" bindings only resolve because the binding context
            // is this view model.
            BindingContext = ViewModel;

            ViewModel.Page = this;

            // Placeholder content, shown until OnInitializing swaps in the search layout.
            Content = new LoadingLayout();
        }

        public ContactListView()
            : this(new HashSet<string>())
        {
        }

        protected override async void OnInitializing()
        {
            base.OnInitializing();
            RegisterDoneToolbarItem();

            try
            {
                // If loading throws, the error is logged with an alert and the layout is still
                // built, so the list shows whatever Contacts holds.
                await ViewModel.GetContactsAsync();
            }
            catch (Exception ex)
            {
                this.LogWithAlert(ex, Mobile.Core.Resources.Labels.Error_LoadingListFailed);
            }

            var searchBar = new SearchBar
            {
                Placeholder = Mobile.Core.Resources.Labels.SearchContacts,
                HorizontalOptions = LayoutOptions.Fill
            };

            searchBar.SearchButtonPressed += searchBar_SearchButtonPressed;
            searchBar.TextChanged += searchBar_TextChanged;

            var listview = new ListView
            {
                ItemTemplate = new DataTemplate(typeof(ContactListItemCell)),
                HasUnevenRows = true
            };

            listview.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "Contacts");
            listview.ItemTapped += (sender, e) => ViewModel.TapCommand.Execute(e.Item);

            var searchContainer = new StackLayout 
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(0),
                Spacing = 0
            };

            searchContainer.Children.Add(searchBar);
            searchContainer.Children.Add(App.Controls.Separator());
            searchContainer.Children.Add(listview);

            Content = searchContainer;
        }

        private void searchBar_TextChanged(object sender, TextChangedEventArgs textChangedEventArgs)
        {
            // Only a box emptied of text triggers a reset; typing alone never filters, since
            // filtering waits for the search button.
            if (textChangedEventArgs.NewTextValue == string.Empty)
            {
                if (textChangedEventArgs.OldTextValue?.Length > 1)
                {
                    ViewModel.ResetFilter();
                }
                else
                    ViewModel.ResetFilter();
            }
        }

        private void searchBar_SearchButtonPressed(object sender, EventArgs e)
        {
            var searchBar = (SearchBar) sender;
            // Null text becomes empty and the query is lowercased before filtering, so "Ann" is
            // passed as "ann".
            ViewModel.FilterContacts((searchBar.Text ?? string.Empty).ToLower());
        }

        void RegisterDoneToolbarItem()
        {
            // Any Done item already present is removed first, so repeated initialization leaves
            // exactly one.
            var done = ToolbarItems.FirstOrDefault(c => c.Text == Mobile.Core.Resources.Labels.Done);
            if (done != null)
            {
                ToolbarItems.Remove(done);
            }

            var btn = new ToolbarItem
            {
                Text = Mobile.Core.Resources.Labels.Done,
                Order = ToolbarItemOrder.Primary,
                Icon = "toolbar_check.png",
            };
            // Resolves DoneCommand on the binding context, which is the view model.
            btn.SetBinding(MenuItem.CommandProperty, "DoneCommand");
            ToolbarItems.Add(btn);
        }
    }
}
