/*
 * Shows one customer's profile, loaded by ID when the page first initializes. BuildUI turns the
 * loaded customer into a header, one tappable row per non-empty email or phone, and a row for the
 * main address. Each tap goes through StartWithPhone, which gets the device phone service and
 * reports a missing service or a failure as an alert. Until the load finishes the page shows a
 * loading layout, and it shows an error layout if the load fails.
 */
using System;
using System.Collections.Generic;
using Mobile.Core.Controls;
using Mobile.Core.Gestures;
using Mobile.Core.Models;
using Mobile.Core.Resources;
using Mobile.Core.ViewModels;
using Xamarin.Forms;

namespace Mobile.Core.Views
{
    /// <summary>
    /// A customer's profile: photo, name, rank and ID, then the ways to reach them (email and
    /// phones start the device's mail and dialer) and their main address.
    /// </summary>
    public class CustomerView : AuthenticatedContentPage<CustomerViewModel>
    {
        public CustomerView(int customerID)
        {
            // Stored in the constructor so it is in place when OnInitializing loads the customer.
            ViewModel.CustomerID = customerID;
            Title = Labels.Profile;
            Padding = 0;
            Content = new LoadingLayout();
        }

        protected override async void OnInitializing()
        {
            base.OnInitializing();

            try
            {
                await ViewModel.GetCustomerAsync();
                // Placed inside the try, so an exception while building the layout is handled like
                // a failed load.
                BuildUI();
            }
            catch (Exception ex)
            {
                ViewModel.IsBusy = false;
                // Replaces the loading layout, which would otherwise stay on screen after the
                // failure.
                Content = new EmptyListLayout(Labels.Error_LoadingListFailed, "emptylist_users.png");
                this.LogWithAlert(ex, Labels.Error_LoadingListFailed);
            }
        }

        void BuildUI()
        {
            var customer = ViewModel.Customer;
            // A load that returns no customer shows the Unknown layout instead of an empty
            // profile.
            if (customer == null)
            {
                Content = new EmptyListLayout(Labels.Unknown, "emptylist_users.png");
                return;
            }

            // The title changes from the generic profile label to the customer's name once the
            // data is in.
            Title = customer.FullName;

            var layout = new StackLayout { Spacing = 0 };

            var name = App.Controls.PrimaryContentLabel(customer.FullName, isBold: true);
            name.FontSize = App.Fonts.Lead;
            var header = new ListItemLayout
            {
                PrimaryIcon = new Avatar(customer.CustomerID),
                PrimaryContent = new List<View>
                {
                    name,
                    App.Controls.SecondaryContentLabel().Bind(Label.TextProperty, nameof(CustomerViewModel.RankIdentifier)),
                    App.Controls.SecondaryContentLabel(string.Format(Labels.IDFormat, customer.CustomerID))
                }
            };
            // The company line is added only when there is one, after the ID.
            if (!string.IsNullOrEmpty(customer.Company))
                header.PrimaryContent.Add(App.Controls.SecondaryContentLabel(customer.Company));
            layout.Children.Add(header);

            layout.Children.Add(App.Controls.Separator());
            layout.Children.Add(App.Controls.Subheader(Labels.ContactDetails));

            // Each lambda reads the customer's field when tapped. AddContactRow drops any entry
            // whose value is null or empty, so a customer with only an email and a mobile gets two
            // rows.
            AddContactRow(layout, customer.Email, Labels.Email, "icon_mail.png", phone => phone.StartEmail(customer.Email), Labels.Error_UnableToStartEmailService);
            AddContactRow(layout, customer.Phone, Labels.PrimaryPhone, "phone.png", phone => phone.StartCall(customer.Phone), Labels.Error_UnableToStartPhoneService);
            AddContactRow(layout, customer.Phone2, Labels.Work, "phone.png", phone => phone.StartCall(customer.Phone2), Labels.Error_UnableToStartPhoneService);
            AddContactRow(layout, customer.MobilePhone, Labels.Mobile, "phone.png", phone => phone.StartCall(customer.MobilePhone), Labels.Error_UnableToStartPhoneService);

            var address = customer.MainAddress;
            // The address row needs both an address and a first line; tapping it asks the phone
            // service to navigate to that address.
            if (address != null && !string.IsNullOrEmpty(address.Address1))
            {
                layout.Children.Add(App.Controls.ListItemSeparator());
                layout.Children.Add(new ListItemLayout
                {
                    PrimaryIcon = new Image { Source = "icon_mapmarker.png" },
                    PrimaryIconSize = IconSize.Half,
                    PrimaryContent = new List<View>
                    {
                        App.Controls.PrimaryContentLabel(address.AddressDisplay),
                        App.Controls.SecondaryContentLabel(address.CityStateZip),
                        App.Controls.SecondaryContentLabel(Labels.Address)
                    },
                    PrimaryGestures = new List<IGestureRecognizer>
                    {
                        GestureRecognizerFactory.AnimatedTap(view => StartWithPhone(phone => phone.StartNavigation(address), Labels.Error_UnableToStartNavigationService), true)
                    }
                });
            }

            Content = new ScrollView { Content = layout };
        }

        void AddContactRow(StackLayout layout, string value, string label, string icon, Action<Services.IPhoneService> start, string error)
        {
            // Returning before the separator keeps an empty value from leaving a stray separator.
            if (string.IsNullOrEmpty(value))
                return;

            layout.Children.Add(App.Controls.ListItemSeparator());
            layout.Children.Add(new ListItemLayout
            {
                PrimaryIcon = new Image { Source = icon },
                PrimaryIconSize = IconSize.Half,
                PrimaryContent = new List<View>
                {
                    App.Controls.PrimaryContentLabel(value),
                    App.Controls.SecondaryContentLabel(label)
                },
                PrimaryGestures = new List<IGestureRecognizer>
                {
                    GestureRecognizerFactory.AnimatedTap(view => StartWithPhone(start, error), true)
                }
            });
        }

        void StartWithPhone(Action<Services.IPhoneService> start, string error)
        {
            // App.Device can itself be null, so a null device and a device without a phone service
            // both end in the alert below, with no exception.
            var phone = App.Device?.PhoneService;
            if (phone == null)
            {
                this.LogWithAlert(null, error);
                return;
            }

            try
            {
                // Errors thrown by the service call are caught and shown with the caller's
                // message, so a failed start does not escape the tap handler.
                start(phone);
            }
            catch (Exception ex)
            {
                this.LogWithAlert(ex, error);
            }
        }
    }
}
