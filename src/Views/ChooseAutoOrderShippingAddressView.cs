/*
 * Lets the user choose a shipping address for an autoship order, or enter a new one. The
 * constructors show a loading placeholder and can preset SelectedAddressType and the address list.
 * When the authenticated page appears, it fetches addresses if the list is empty and then calls
 * BuildUI, which replaces the placeholder with a scrolling list. The list has contact fields bound
 * to ShoppingContext.ShippingAddress, one row per saved address and a final new-address row. Each
 * row's radio icon and the visibility of its confirm panel are bound to SelectedAddressType;
 * tapping a row sets that value, and the confirm button runs ShipToAddressCommand with the row's
 * AddressType.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;

using Mobile.Core.Controls;
using Mobile.Core.Gestures;
using Mobile.Core.Models;
using Mobile.Core.ViewModels;

namespace Mobile.Core.Views
{
	public class ChooseAutoOrderShippingAddressView : AuthenticatedContentPage<ChooseAutoOrderShippingAddressViewModel>
	{
		public ChooseAutoOrderShippingAddressView ()
		{
            Title                   = Mobile.Core.Resources.Labels.ShippingAddress;
            Padding                 = 0;
            BackgroundColor         = Color.White;
            // This placeholder stays until BuildUI runs from OnAuthenticatedAppearing.
            Content                 = new LoadingLayout();
		}

        /// <summary>
        /// Chaining to this() applies the title, padding, background and loading placeholder before
        /// the selection is preset.
        /// </summary>
        public ChooseAutoOrderShippingAddressView(AddressType selectedAddressType) : this()
        {
            ViewModel.SelectedAddressType = selectedAddressType;
        }

        public ChooseAutoOrderShippingAddressView(
            IEnumerable<Address> addresses) : this()
        {
            // ToList copies the sequence into the list that BuildUI reads by Count and index. A
            // non-empty list here means OnAuthenticatedAppearing skips fetching addresses.
            ViewModel.Addresses = addresses.ToList();
        }

        public ChooseAutoOrderShippingAddressView(
            IEnumerable<Address> addresses,
            AddressType          selectedAddressType) : this()
        {
            ViewModel.SelectedAddressType = selectedAddressType;
            ViewModel.Addresses           = addresses.ToList();
        }

        protected void BuildUI()
        {
            var contentScroll = new ScrollView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions   = LayoutOptions.FillAndExpand,
            };

            // The header item holds first and last name side by side, then email and phone. All of
            // them bind by path to ShoppingContext.ShippingAddress, so edits go straight to that
            // shared address rather than to a saved one.
            var stackLayout = new StackLayout
            {
                VerticalOptions     = LayoutOptions.StartAndExpand,
                HorizontalOptions   = LayoutOptions.FillAndExpand,
                Spacing             = 0,
                Children =
                {
                    new ListItemLayout
                    {
                        PrimaryIcon     = new Image
                        {
                            Source = "icon_user.png"
                        },
                        PrimaryContent  =
                        {
                            new StackLayout
                            {
                                Orientation = StackOrientation.Horizontal,
                                HorizontalOptions   = LayoutOptions.FillAndExpand,
                                Spacing             = App.Layouts.Margin / 2,
                                Children =
                                {
                                    new Func<View>(() => {
                                        var firstNameEntry = App.Controls.Entry(Mobile.Core.Resources.Labels.FirstName).Bind(FloatLabelEntry.TextProperty, "ShoppingContext.ShippingAddress.FirstName");
                                        // FillAndExpand on both entries lets them split the
                                        // horizontal row between them.
                                        firstNameEntry.HorizontalOptions = LayoutOptions.FillAndExpand;
                                        return firstNameEntry;
                                    }),
                                    new Func<View>(() => {
                                        var lastNameEntry = App.Controls.Entry(Mobile.Core.Resources.Labels.LastName).Bind(FloatLabelEntry.TextProperty, "ShoppingContext.ShippingAddress.LastName");
                                        lastNameEntry.HorizontalOptions = LayoutOptions.FillAndExpand;
                                        return lastNameEntry;
                                    }),
                                }
                            },
                            App.Controls.HorizontalSpacer(App.Layouts.Margin / 2),
                            new Func<View>(() => {
                                var emailEntry = App.Controls.EmailEntry().Bind(FloatLabelEntry.TextProperty, "ShoppingContext.ShippingAddress.Email");
                                emailEntry.HorizontalOptions = LayoutOptions.FillAndExpand;
                                return emailEntry;
                            }),
                            App.Controls.HorizontalSpacer(App.Layouts.Margin / 2),
                            new Func<View>(() => {
                                var phoneEntry = App.Controls.PhoneEntry().Bind(FloatLabelEntry.TextProperty, "ShoppingContext.ShippingAddress.Phone");
                                phoneEntry.HorizontalOptions = LayoutOptions.FillAndExpand;
                                return phoneEntry;
                            })
                        }
                    },
                    App.Controls.Separator(App.Layouts.Margin / 2, 0),
                    App.Controls.Subheader(Mobile.Core.Resources.Labels.ShippingAddress),
                }
            };

            // A separator is added only before the second and later addresses; with addresses A, B
            // and C the order is A, separator, B, separator, C. The separator after the loop then
            // sits before the new-address row, or right after the subheader when the list is
            // empty.
            for (var i = 0; i < ViewModel.Addresses.Count; i++)
            {
                if (i > 0)
                {
                    stackLayout.Children.Add(App.Controls.ListItemSeparator(0));
                }

                stackLayout.Children.Add(ShippingAddress(ViewModel.Addresses[i]));
            }

            stackLayout.Children.Add(App.Controls.ListItemSeparator(0));
            stackLayout.Children.Add(NewShippingAddress());

            contentScroll.Content   = stackLayout;
            Content                 = contentScroll;
        }

        /// <summary>
        /// Builds one saved-address entry from two stacked items: a tappable row with a radio icon
        /// and the address lines, and a confirm panel shown only while this row is selected.
        /// </summary>
        protected Layout<View> ShippingAddress(Address address)
        {
            Func<string, Label> generateSmallText = (text) => {
                var label = App.Controls.SecondaryContentLabel(text, 1, false);
                label.TextColor = App.Colors.Text;
                return label;
            };

            // The name line reads ShoppingContext.ShippingAddress.FullName once, while the layout
            // is being built. The address lines come from the given address, so renaming in the
            // header does not update rows that are already built.
            var layout = new StackLayout
            {
                Spacing = 0,
                Children =
                {
                    new ListItemLayout
                    {
                        // The converter gets the bound SelectedAddressType as value and this row's
                        // address as parameter, and returns the on icon only when the two types
                        // match. Because matching is by Type, rows that share an AddressType light
                        // up together.
                        PrimaryIcon     = new Image().Bind(Image.SourceProperty, "SelectedAddressType", address, (value, parameter) => {
                            var source = "icon_radiobutton_off.png";

                            var parameterAddress = parameter as Address;
                            if (parameterAddress != null)
                            {
                                if ((AddressType)value == parameterAddress.Type)
                                {
                                    source = "icon_radiobutton_on.png";
                                }
                            }

                            return source;
                        }),
                        PrimaryIconSize = IconSize.Half,
                        PrimaryContent  = new List<View>
                        {
                            generateSmallText(ViewModel.ShoppingContext.ShippingAddress.FullName),
                            generateSmallText(address.AddressDisplay),
                            generateSmallText(address.CityStateZip),
                            generateSmallText(address.Country),
                        },
                        PrimaryGestures = new List<IGestureRecognizer>
                        {
                            GestureRecognizerFactory.AnimatedTapAsync(async(view) => {
                                // Setting SelectedAddressType makes the bindings swap the icons
                                // and show or hide each confirm panel.
                                ViewModel.SelectedAddressType = address.Type;
                            }, true)
                        }
                    },
                    new ListItemLayout
                    {
                        ForcePrimaryIconSpacing = true,
                        PrimaryContent = {
                            new StackLayout
                            {
                                Spacing = 0,
                                Children =
                                {
                                    App.Controls.PrimaryButton(Mobile.Core.Resources.Labels.ShipToThisAddress).Bind(Button.CommandProperty, "ShipToAddressCommand").Bind(Button.CommandParameterProperty, "ShipToAddressCommand", address.Type, (view, parameter) => {
                                        // The converter ignores the bound command and returns the
                                        // captured address.Type, so the command receives this
                                        // row's AddressType as its parameter.
                                        return ((AddressType)parameter);
                                    }),
                                    App.Controls.HorizontalSpacer(),
                                }
                            }
                        }
                    }.Bind(IsVisibleProperty, "SelectedAddressType", address, (value, parameter) => {
                        // The visibility test is the same type match as the icon, so the panel
                        // shows exactly when this row's icon is on.
                        var parameterAddress = parameter as Address;
                        return parameterAddress != null && (AddressType)value == parameterAddress.Type;
                    }),
                }
            };

            return layout;
        }

        /// <summary>
        /// Mirrors ShippingAddress but is keyed to AddressType.New, and its confirm panel holds an
        /// AddressEditor for ViewModel.NewAddress above the button.
        /// </summary>
        protected Layout<View> NewShippingAddress()
        {
            Func<string, Label> generateSmallText = (text) => {
                var label = App.Controls.SecondaryContentLabel(text, 1, false);
                label.TextColor = App.Colors.Text;
                return label;
            };

            var layout = new StackLayout(){
                Spacing = 0,
                Children =
                {
                    new ListItemLayout
                    {
                        PrimaryIcon = new Image().Bind(Image.SourceProperty, "SelectedAddressType", (value) => {
                            var source = "icon_radiobutton_off.png";

                            // Only AddressType.New turns this icon on; every other selection
                            // leaves it off.
                            if ((AddressType)value == AddressType.New)
                            {
                                source = "icon_radiobutton_on.png";
                            }

                            return source;
                        }),
                        PrimaryIconSize = IconSize.Half,
                        PrimaryContent = new List<View>
                        {
                            generateSmallText(Mobile.Core.Resources.Labels.NewAddress + "...")
                        },
                        PrimaryGestures = new List<IGestureRecognizer>
                        {
                            GestureRecognizerFactory.AnimatedTapAsync(async(view) => {
                                ViewModel.SelectedAddressType = AddressType.New;
                            }, true)
                        }
                    },
                    new ListItemLayout
                    {
                        ForcePrimaryIconSpacing = true,
                        PrimaryContent = {
                            new StackLayout
                            {
                                // The editor is created once per build and then hidden or shown by
                                // the visibility binding, so switching selection away and back
                                // reuses the same editor instance.
                                Spacing = 0,
                                Children =
                                {
                                    new AddressEditor(ViewModel.NewAddress, ViewModel.ShoppingContext),
                                    App.Controls.HorizontalSpacer(),
                                    App.Controls.PrimaryButton(Mobile.Core.Resources.Labels.ShipToThisAddress).Bind(Button.CommandProperty, "ShipToAddressCommand").Bind(Button.CommandParameterProperty, "ShipToAddressCommand", AddressType.New, (view, parameter) => {
                                        // As in the saved rows, the bound value is ignored and the
                                        // command parameter is always AddressType.New.
                                        return ((AddressType)parameter);
                                    }),
                                    App.Controls.HorizontalSpacer(),
                                }
                            }
                        }
                    }.Bind(IsVisibleProperty, "SelectedAddressType", (value) => (((AddressType)value) == AddressType.New))
                }
            };

            return layout;
        }

        /// <summary>
        /// Being async void, this catches its own fetch errors and shows an alert. BuildUI still
        /// runs after a failure, leaving only the header and the new-address row.
        /// </summary>
        protected override async void OnAuthenticatedAppearing()
        {
            base.OnAuthenticatedAppearing();

            try
            {
                // Addresses are fetched only when none are loaded, so a list passed to a
                // constructor, or one loaded on an earlier appearance, is reused.
                if (ViewModel.Addresses.Count == 0)
                {
                    await ViewModel.GetCustomerAddressesAsync();
                }
            }
            catch (Exception ex)
            {
                this.LogWithAlert(ex, Mobile.Core.Resources.Labels.Error_LoadingListFailed);
            }

            // Each appearance rebuilds the whole content, which discards the previous view tree,
            // including the AddressEditor.
            BuildUI();
        }
	}
}
