/*
 * Renders one Address as a list cell and, for non-main addresses, offers a Delete context action.
 * Each binding context change rebuilds the cell. A filled address binds its display line,
 * city/state/zip, country and a formatted type, while an empty one shows a "Tap to add" prompt
 * with its type. Delete clears the matching mail or other address fields on the customer through
 * the data service, invalidates the cached customer, then asks the parent list's view model to
 * reload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

using Mobile.Core.Controls;
using Mobile.Core.Converters;
using Mobile.Core.Models;
using Mobile.Core.Resources;
using Mobile.Core.ViewModels;
using TeltaLor.WebService;
using Mobile.Core.Services.Solnenia;

namespace Mobile.Core.Views
{
    public class AddressListItemCell : ViewCell
    {
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            var address = (Address)this.BindingContext;
            // The list sets a null context on the cells it lets go when the addresses reload.
            if (address == null)
                return;

            var layout = new ListItemLayout();
            // Whether AddressDisplay is empty decides between the filled layout and the "Tap to
            // add" prompt.
            if (!String.IsNullOrEmpty(address.AddressDisplay))
            {
                layout = new ListItemLayout
                {
                    PrimaryContent = new List<View>
                    {
                        App.Controls.PrimaryContentLabel()
                            .Bind(Label.TextProperty, "AddressDisplay"),
                        App.Controls.PrimaryContentLabel()
                            .Bind(Label.TextProperty, "CityStateZip"),
                        App.Controls.PrimaryContentLabel()
                            .Bind(Label.TextProperty, "Country"),
                        App.Controls.SecondaryContentLabel()
                            .Bind(Label.TextProperty, new Binding
                            {
                                Path = "Type",
                                Converter = new ValueConverter<String>(value =>
                                {
                                    // The converter maps the Type enum to a localized label
                                    // through FormatAddressType.
                                    return FormatAddressType((AddressType)value);
                                }),
                            }),
                    }
                };
            }
            else
            {
                layout = new ListItemLayout
                {
                    PrimaryContent = new List<View>
                    {
                        App.Controls.TertiaryContentLabel("Tap to add"),
                        App.Controls.SecondaryContentLabel()
                            .Bind(Label.TextProperty, "Type"),
                    }
                };
            }

            var deleteAction = new MenuItem { Text = "Delete", IsDestructive = true };
            // Binding to "." makes the Address itself the command parameter, and the Clicked
            // handler reads it back from there.
            deleteAction.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
            deleteAction.Clicked += async (sender, e) =>
            {
                var item = ((MenuItem)sender).CommandParameter as Address;
                if (item != null)
                {
                    try
                    {
                        var customer = App.Identity;
                        // Only Mail and Other fill this request. Main never reaches here, because
                        // the action is not added for main addresses.
                        var request = new UpdateCustomerRequest();
                        if (item.Type == AddressType.Mail)
                        {
                            request = new UpdateCustomerRequest
                            {
                                CustomerID = customer.CustomerID,
                                MailAddress1 = string.Empty,
                                MailAddress2 = string.Empty,
                                MailCity = string.Empty,
                                MailState = string.Empty,
                                MailZip = string.Empty,
                                MailCountry = string.Empty,
                            };
                        }
                        else if (item.Type == AddressType.Other)
                        {
                            request = new UpdateCustomerRequest
                            {
                                CustomerID = customer.CustomerID,
                                OtherAddress1 = string.Empty,
                                OtherAddress2 = string.Empty,
                                OtherCity = string.Empty,
                                OtherState = string.Empty,
                                OtherZip = string.Empty,
                                OtherCountry = string.Empty,
                            };
                        }

                        await App.DataService.UpdateCustomerAsync(request);

                        // The cache is invalidated after the update and before the reload, so the
                        // reload does not read stale data. For customer 42 the key is
                        // "Customer_42".
                        await App.Cache.InvalidateAsync("Customer_" + customer.CustomerID);
                        // This requires the cell's parent to be a ListView whose BindingContext is
                        // a ManageAddressesViewModel, as ManageAddressesView sets up. Any other
                        // host throws here, and the catch below reports it.
                        await ((ManageAddressesViewModel)((ListView)this.Parent).BindingContext).GetCustomerAddresses();
                    }
                    catch (Exception ex)
                    {
                        // Errors are shown on the last page of the navigation stack, since the
                        // cell has no page of its own.
                        App.Navigation.NavigationStack.LastOrDefault().LogWithAlert(ex, String.Format(Labels.Alert_GenericErrorBodyWithExceptionFormat, ex.Message));
                    }
                }
            };

            // The actions are cleared first because the cell is rebuilt on every context change.
            // Without this, a cell that once held a Mail address would keep Delete when it shows
            // the main address.
            this.ContextActions.Clear();
            if (address.Type != AddressType.Main)
            {
                this.ContextActions.Add(deleteAction);
            }

            this.View = layout;
        }

        public string FormatAddressType(AddressType type)
        {
            switch (type)
            {
                case AddressType.Main:
                    return Labels.AddressType_Main;
                case AddressType.Mail:
                    return Labels.AddressType_Mail;
                case AddressType.Other:
                    return Labels.AddressType_Other;
            }

            // Any value not matched above falls back to "New".
            return "New";
        }
    }
}
