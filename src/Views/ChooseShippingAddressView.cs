/*
 * Builds the checkout page where the order's shipping address is picked. When the page appears it
 * loads the customer's saved addresses once. It then lays out recipient entries bound straight to
 * ShoppingContext.ShippingAddress, one radio option per saved address and a final option for a new
 * address. Every option reads and writes the view model's SelectedAddressType, which both draws
 * the radio icons and decides whose actions are shown. Each option's button sends that option's
 * AddressType to ShipToAddressCommand.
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
    /// Where the order ships: the recipient's name, email and phone, then one of the customer's
    /// saved addresses or a new one. The chosen address opens its "Ship to this address" button,
    /// which stores it on the order and goes back to checkout.
    /// </summary>
    public class ChooseShippingAddressView : AuthenticatedContentPage<ChooseShippingAddressViewModel>
    {
        public ChooseShippingAddressView()
        {
            Title = Labels.ShippingAddress;
            Padding = 0;
            Content = new LoadingLayout();
        }

        /// <summary>
        /// Runs each time the page appears after authentication, so the whole layout is rebuilt on
        /// every return to this page.
        /// </summary>
        protected override async void OnAuthenticatedAppearing()
        {
            base.OnAuthenticatedAppearing();

            try
            {
                // Addresses are fetched only while the list is empty, so coming back to the page
                // reuses what was loaded instead of calling the service again.
                if (ViewModel.Addresses.Count == 0)
                    await ViewModel.GetCustomerAddressesAsync();
            }
            catch (Exception ex)
            {
                // A failed load is reported but does not stop the page: the UI is still built
                // below with whatever addresses there are, so the new-address option stays usable.
                this.LogWithAlert(ex, Labels.Error_LoadingListFailed);
            }

            BuildUI();
        }

        void BuildUI()
        {
            var layout = new StackLayout { Spacing = 0 };

            // The recipient, written straight into the order's shipping address
            var names = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = App.Layouts.Margin / 2,
                Children =
                {
                    App.Controls.Entry(Labels.FirstName).Bind(FloatLabelEntry.TextProperty, "ShoppingContext.ShippingAddress.FirstName"),
                    App.Controls.Entry(Labels.LastName).Bind(FloatLabelEntry.TextProperty, "ShoppingContext.ShippingAddress.LastName")
                }
            };
            layout.Children.Add(new ListItemLayout
            {
                PrimaryIcon = new Image { Source = "icon_user.png" },
                PrimaryContent = new List<View>
                {
                    names,
                    App.Controls.EmailEntry().Bind(FloatLabelEntry.TextProperty, "ShoppingContext.ShippingAddress.Email"),
                    App.Controls.PhoneEntry().Bind(FloatLabelEntry.TextProperty, "ShoppingContext.ShippingAddress.Phone")
                }
            });
            layout.Children.Add(App.Controls.Separator(App.Layouts.Margin / 2, 0));
            layout.Children.Add(App.Controls.Subheader(Labels.ShippingAddress));

            // Options are keyed by address type rather than by address, so saved addresses that
            // share a type are selected, and shown open, together.
            foreach (var address in ViewModel.Addresses)
            {
                layout.Children.Add(Option(address.Type, new List<View>
                {
                    App.Controls.PrimaryContentLabel(address.AddressDisplay),
                    App.Controls.SecondaryContentLabel(address.CityStateZip),
                    App.Controls.SecondaryContentLabel(address.Country)
                }, null));
                layout.Children.Add(App.Controls.ListItemSeparator(0));
            }

            // The new-address option always comes last and is the only one given an editor, built
            // over ViewModel.NewAddress and the shopping context.
            layout.Children.Add(Option(AddressType.New, new List<View>
            {
                App.Controls.PrimaryContentLabel(Labels.NewAddress + "...")
            }, new AddressEditor(ViewModel.NewAddress, ViewModel.ShoppingContext)));

            // Replaces the loading layout set in the constructor; the scroll view lets a long
            // address list run past the screen.
            Content = new ScrollView { Content = layout };
        }

        /// <summary>
        /// One choice: a radio row that selects the address type, and below it, while selected,
        /// the editor (for a new address) and the button that ships there.
        /// </summary>
        View Option(AddressType type, List<View> description, View editor)
        {
            // The radio icon tests whether the bound SelectedAddressType equals this option's
            // type. A value that is not an AddressType, such as null before any choice, shows the
            // icon off. A tap sets the type, which updates every option's icon at once.
            var row = new ListItemLayout
            {
                PrimaryIcon = new Image().Bind(Image.SourceProperty, nameof(ChooseShippingAddressViewModel.SelectedAddressType),
                    value => value is AddressType && (AddressType)value == type ? "icon_radiobutton_on.png" : "icon_radiobutton_off.png"),
                PrimaryIconSize = IconSize.Half,
                PrimaryContent = description,
                PrimaryGestures = new List<IGestureRecognizer>
                {
                    GestureRecognizerFactory.AnimatedTap(view => ViewModel.SelectedAddressType = type, true)
                }
            };

            var actions = new StackLayout { Spacing = App.Layouts.Margin / 2 };
            // Saved addresses pass a null editor, so their actions are just the button.
            if (editor != null)
                actions.Children.Add(editor);
            actions.Children.Add(App.Controls.PrimaryButton(Labels.ShipToThisAddress)
                .Bind(Button.CommandProperty, nameof(ChooseShippingAddressViewModel.ShipToAddressCommand))
                .With(button => button.CommandParameter = type));

            // The actions sit in a second layout whose visibility uses the same test as the radio
            // icon. Only the selected option's button, plus the editor for a new address, is on
            // screen.
            var selected = new ListItemLayout
            {
                ForcePrimaryIconSpacing = true,
                PrimaryContent = new List<View> { actions }
            }.Bind(IsVisibleProperty, nameof(ChooseShippingAddressViewModel.SelectedAddressType), value => value is AddressType && (AddressType)value == type);

            return new StackLayout { Spacing = 0, Children = { row, selected } };
        }
    }
}
