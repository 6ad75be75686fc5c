/*
 * Shows the customer's addresses in a list. The view model is created lazily and set as the
 * binding context, and a loading layout is shown until OnInitializing fetches the addresses and
 * builds the list. Each row is an AddressListItemCell, and tapping one opens the edit page with a
 * view model made by ToViewModel. An empty-state layout covers the list when there are no
 * addresses. A "Refresh" message from AddressViewModel repeats the fetch and rebuilds the content.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

using Mobile.Core.Controls;
using Mobile.Core.Models;
using Mobile.Core.Resources;
using Mobile.Core.Services.Solnenia;
using Mobile.Core.ViewModels;

namespace Mobile.Core.Views
{
    public class ManageAddressesView : AuthenticatedContentPage
    {
        private ManageAddressesViewModel _viewModel;
        /// <summary>
        /// The lazy getter gives the constructor, the message handler and the tap handler one
        /// shared instance.
        /// </summary>
        private ManageAddressesViewModel ViewModel
        {
            get { return _viewModel ?? (_viewModel = new ManageAddressesViewModel()); }
        }

        public ManageAddressesView()
            : base()
        {
            this.Title = Labels.Addresses;

            this.BindingContext = this.ViewModel;
            this.Content = new LoadingLayout();

            // This page is the subscriber, and each Refresh message refetches the addresses and
            // replaces the whole content.
            MessagingCenter.Subscribe<AddressViewModel>(this, "Refresh", async (sender) =>
            {
                try
                {
                    this.IsBusy = true;
                    this.ViewModel.IsBusy = true;
                    App.Logger.Log("Message center Refresh message received");

                    try
                    {
                        await this.ViewModel.GetCustomerAddresses();
                        await this.OnInitializingSuccessAsync();
                    }
                    catch (Exception ex)
                    {
                        this.LogWithAlert(ex, String.Format(Labels.Alert_GenericErrorBodyWithExceptionFormat, ex.Message));
                    }

                    // The inner catch handles load failures, so this reset runs even when loading
                    // fails.
                    this.IsBusy = false;
                }
                catch (Exception ex)
                {
                    this.LogWithAlert(ex, Labels.Error_LoadingListFailed);
                }
            });
        }

        protected async override void OnInitializing()
        {
            base.OnInitializing();

            try
            {
                await this.ViewModel.GetCustomerAddresses();
                await this.OnInitializingSuccessAsync();
            }
            catch (Exception ex)
            {
                this.LogWithAlert(ex, String.Format(Labels.Alert_GenericErrorBodyWithExceptionFormat, ex.Message));
            }
        }
        
        protected override async Task OnInitializingSuccessAsync()
        {
            var relativeLayout = new RelativeLayout
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
            };

            var listview = new ListView { HasUnevenRows = true, ItemTemplate = new DataTemplate(typeof(AddressListItemCell)) }
                .Bind(ListView.ItemsSourceProperty, "Addresses");
                listview.ItemTapped += async (sender, e) =>
                {
                    ((ListView)sender).SelectedItem = null;
                    var item = e.Item as Address;
                    if (item != null)
                    {
                        var viewModel = this.ViewModel.ToViewModel(item);
                        await App.Navigation.PushAsync(new Account.ManageAddressView(viewModel));
                    }
                };

            // The list is pinned to the parent's origin and sized to the parent's full width and
            // height.
            relativeLayout.Children.Add(listview,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent(parent => parent.Width),
                Constraint.RelativeToParent(parent => parent.Height)
            );

            var emptyList = new EmptyListLayout(Labels.NoAddressesFound, "emptylist_orders.png")
                .Bind(VisualElement.IsVisibleProperty, "Addresses", value => (value as List<Address>)?.Count == 0);
            // The empty-state layout takes the list's position and size, so it sits exactly over
            // the list.
            relativeLayout.Children.Add(emptyList,
                Constraint.RelativeToView(listview, (parent, sibling) => { return sibling.X; }),
                Constraint.RelativeToView(listview, (parent, sibling) => { return sibling.Y; }),
                Constraint.RelativeToView(listview, (parent, sibling) => { return sibling.Width; }),
                Constraint.RelativeToView(listview, (parent, sibling) => { return sibling.Height; })
            );

            this.Content = relativeLayout;
        }
    }
}
