/*
 * Lists the signed-in user's payment methods and opens an editor for a tapped one. The view model
 * loads the methods, after which OnInitializingSuccessAsync replaces the loading placeholder with
 * a list bound to PaymentMethods and an empty-list overlay of the same size. The same
 * load-then-build sequence runs on first initialization and again whenever a
 * ManagePaymentMethodViewModel sends a "Refresh" message, so the whole layout is rebuilt after
 * each refresh. Load failures are logged and shown as alerts.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Mobile.Core.Helpers;
using Mobile.Core.Models;
using Mobile.Core.Resources;
using Mobile.Core.ViewModels.Account;
using Mobile.Core.Views.Account.Cells;
using Xamarin.Forms;

namespace Mobile.Core.Views.Account
{
    class ManagePaymentMethodsView : AuthenticatedContentPage<ManagePaymentMethodsViewModel>
    {
        public ManagePaymentMethodsView()
        {
            Title = Labels.Payments;

            Content = new LoadingLayout();

            // Subscribed with this page as subscriber; each "Refresh" reloads the methods and
            // builds a new layout.
            MessagingCenter.Subscribe<ManagePaymentMethodViewModel>(this, "Refresh", async sender =>
            {
                try
                {
                    // Busy is set on both the page and its view model before the reload.
                    IsBusy = true;
                    ViewModel.IsBusy = true;
                    App.Logger.Log("Message center Refresh message received");

                    // A failed load is handled here, so IsBusy is reset.
                    try
                    {

                        await ViewModel.GetCustomerPaymentMethods();

                        // Rebuilds the list and overlay from the freshly loaded PaymentMethods.
                        await OnInitializingSuccessAsync();
                    }
                    catch (Exception ex)
                    {
                        ex.LogWithAlert(this, string.Format(Labels.Alert_GenericErrorBodyWithExceptionFormat, ex.Message));
                    }

                    // Reached after a successful load or after the inner catch has shown its
                    // alert, so the page's IsBusy is cleared in both cases.
                    IsBusy = false;
                }
                catch (Exception ex)
                {
                    // Catches anything thrown outside the inner load, such as from the logger.
                    ex.LogWithAlert(this, Labels.Error_LoadingListFailed);
                }
            });
        }

        /// <summary>
        /// First load: fetches the methods, then builds the layout; an error shows an alert with
        /// the exception's message and keeps the loading layout.
        /// </summary>
        protected override async void OnInitializing()
        {
            base.OnInitializing();
            try
            {

                await ViewModel.GetCustomerPaymentMethods();

                await OnInitializingSuccessAsync();
            }
            catch (Exception ex)
            {
                ex.LogWithAlert(this, string.Format(Labels.Alert_GenericErrorBodyWithExceptionFormat, ex.Message));
            }
        }

        protected override async Task OnInitializingSuccessAsync()
        {
            // This is the main layout for the view
            var relativeLayout = new RelativeLayout
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand
            };

            // Each row is a PaymentMethodListItemCell with its own height, and the list's items
            // come from the view model's PaymentMethods.
            var listView = new ListView
            {
                HasUnevenRows = true,
                ItemTemplate = new DataTemplate(typeof (PaymentMethodListItemCell))
            }.Bind(ItemsView<Cell>.ItemsSourceProperty, "PaymentMethods");
            // Clearing the selection lets the same row be tapped again.
            listView.ItemTapped += async (sender, e) =>
            {
                // Unselect the Listview
                ((ListView) sender).SelectedItem = null;

                try
                {
                    // An item that is not an IPaymentMethod becomes null here and is passed on as
                    // null.
                    var paymentMethod = e.Item as IPaymentMethod;

                    // Need a view model
                    var paymentMethodViewModel = ViewModel.GetListViewCellViewModel(paymentMethod);
                    // No editor view model means no navigation.
                    if (paymentMethodViewModel != null)
                    {
                        await App.Navigation.PushAsync(new ManagePaymentMethodView(paymentMethodViewModel));
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while finding the editor or pushing the page ends in this alert.
                    ex.LogWithAlert(this, "No payment method editor found");
                }
            };

            // This is the layout for the list
            relativeLayout.Children.Add(listView,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent(parent => parent.Width),
                Constraint.RelativeToParent(parent => parent.Height));

            // This is the layout that is overlayed when the list is empty
            var emptyListLayout = new EmptyListLayout(Labels.NoAddressesFound, "emptylist_orders.png", false, 100d).Bind(TableView.IsVisibleProperty, "PaymentMethods",
                value =>
                {
                    var valueAsList = value as System.Collections.Generic.List<IPaymentMethod>;
                    // check if null because in the beginning this property will be null and since we are binding with a converter it wont be updated again
                    return valueAsList != null && valueAsList.Count == 0;
                });
            // Added after the list so it draws above it, and it copies the list's position and
            // size; its visibility converter shows it only for a List<IPaymentMethod> with a count
            // of 0, so a null or non-empty value keeps it hidden.
            relativeLayout.Children.Add(emptyListLayout,
                Constraint.RelativeToView(listView, (parent, sibling) => sibling.X),
                Constraint.RelativeToView(listView, (parent, sibling) => sibling.Y),
                Constraint.RelativeToView(listView, (parent, sibling) => sibling.Width),
                Constraint.RelativeToView(listView, (parent, sibling) => sibling.Height));

            // Set is as Content
            Content = relativeLayout;
        }

    }
}
