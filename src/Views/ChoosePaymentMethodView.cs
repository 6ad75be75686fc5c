/*
 * Lets an authenticated user pick how to pay, from a radio-style list of stored payment methods
 * followed by forms for a new credit card or a new bank account. The page shows a loading
 * placeholder until it appears. It then fetches the customer's stored methods, unless the
 * constructor supplied some, and builds the list. Every row binds to the view model's
 * SelectedPaymentMethodType: tapping a row sets it, which turns that row's radio icon on and
 * reveals its detail panel, while every other row's panel hides. Each panel's button runs
 * ChooseOptionCommand with that row's PaymentMethodType as its parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mobile.Core.Gestures;
using Mobile.Core.Models;
using Mobile.Core.ViewModels;
using Xamarin.Forms;
using Mobile.Core.Controls;

namespace Mobile.Core.Views
{
	public class ChoosePaymentMethodView : AuthenticatedContentPage<ChoosePaymentMethodViewModel>
	{
		public ChoosePaymentMethodView()
		{
		    Title = Mobile.Core.Resources.Labels.PaymentMethod;
		    BackgroundColor = Color.White;
		    // The placeholder stays until OnAuthenticatedAppearing calls BuildUI, which replaces
		    // Content with the real list.
		    Content = new LoadingLayout();
		}

        /// <summary>
        /// Passing a non-empty list makes OnAuthenticatedAppearing skip the fetch; an empty list
        /// still triggers it.
        /// </summary>
        public ChoosePaymentMethodView(IEnumerable<IPaymentMethod> paymentMethods)
            : this()
        {
            ViewModel.PaymentMethods = paymentMethods.ToList();
        }

        /// <summary>
        /// Reads PaymentMethods as they are when called, so it must run after loading; each call
        /// builds a fresh tree and replaces the previous Content.
        /// </summary>
        protected void BuildUI()
        {
            var scrollView = new ScrollView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
            var stack = new StackLayout
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
            };
            stack.Children.Add(App.Controls.Subheader(Mobile.Core.Resources.Labels.PaymentMethods));

            // Separators go only between stored methods, never before the first; three methods
            // give item, separator, item, separator, item.
            for (int index = 0; index < ViewModel.PaymentMethods.Count; index++)
            {
                if(index > 0)
                    stack.Children.Add(App.Controls.ListItemSeparator());
                stack.Children.Add(PaymentMethodOnFile(ViewModel.PaymentMethods[index]));
            }

            // Separates the last stored method from the new-card row; with no stored methods the
            // new-card row sits directly under the subheader.
            if (ViewModel.PaymentMethods.Any())
                stack.Children.Add(App.Controls.ListItemSeparator());

            stack.Children.Add(NewCreditCard());
            stack.Children.Add(App.Controls.ListItemSeparator());
            stack.Children.Add(NewBankAccount());

            scrollView.Content = stack;
            Content = scrollView;
        }

        /// <summary>
        /// Builds two stacked rows for one stored method: a tappable summary row, and a confirm
        /// panel that is visible only while the selected type equals this method's
        /// PaymentMethodType.
        /// </summary>
        protected Layout<View> PaymentMethodOnFile(IPaymentMethod paymentMethod)
        {
            var layout = new StackLayout
            {
                Spacing = 0,
            };

            Func<string, Label> generateLabel = text =>
            {
                var label = App.Controls.SecondaryContentLabel(text);
                label.TextColor = App.Colors.Text;
                return label;
            };
            // Chooses the summary text by runtime type. A card shows its last four digits, so a
            // number ending in 1111 reads "Card ending in 1111". A bank account shows its bank
            // name and the last four digits of its account number, and a wallet shows its
            // description. An object of none of these types yields an empty list, so its row shows
            // only the radio icon.
            Func<IPaymentMethod, List<View>> generatePrimaryContent = data =>
            {
                var views = new List<View>();

                var card = data as CreditCard;
                if (card != null)
                    views.Add(generateLabel("Card ending in " + card.CardNumber.Substring(card.CardNumber.Length - 4)));

                var account = data as BankAccount;
                if (account != null)
                    views.Add(generateLabel(string.Format("{0} account ending in {1}", account.BankName, account.AccountNumber.Substring(account.AccountNumber.Length - 4))));

                var wallet = data as Wallet;
                if (wallet != null)
                    views.Add(generateLabel(string.Format("{0} wallet", wallet.WalletDescription)));
                
                return views;
            };
            layout.Children.Add(() => new ListItemLayout
            {
                PrimaryIcon = new Image().Bind(Image.SourceProperty, "SelectedPaymentMethodType", paymentMethod, convert: (value, parameter) =>
                {
                    string imageName = "icon_radiobutton_off.png";
                    var pm = parameter as IPaymentMethod;
                    if (pm != null && (PaymentMethodType)value == pm.PaymentMethodType)
                    {
                        imageName = "icon_radiobutton_on.png";
                    }
                    return imageName;
                }),
                PrimaryIconSize = IconSize.Half,
                PrimaryContent = generatePrimaryContent(paymentMethod),
                PrimaryGestures =
                {
                    GestureRecognizerFactory.AnimatedTapAsync(async view =>
                    {
                        // Changing the selection updates the icon and panel-visibility bindings of
                        // every row at once, which gives the radio-group behaviour.
                        ViewModel.SelectedPaymentMethodType = paymentMethod.PaymentMethodType;
                    }),
                },
            });

            layout.Children.Add(() =>
            {
                var itemLayout = new ListItemLayout
                {
                    ForcePrimaryIconSpacing = true,
                };
                itemLayout.PrimaryContent.Add(() =>
                {
                    var primaryStackLayout = new StackLayout
                    {
                        Spacing = 0,
                    };
                    // The parameter binding converts to this method's PaymentMethodType, so
                    // ChooseOptionCommand receives the type and not the payment method object.
                    primaryStackLayout.Children.Add(() => App.Controls.PrimaryButton(Mobile.Core.Resources.Labels.ChoosePaymentMethod).Bind(Button.CommandProperty, "ChooseOptionCommand").Bind(Button.CommandParameterProperty, "ChooseOptionCommand", paymentMethod.PaymentMethodType, convert: (view, parameter) => (PaymentMethodType)parameter));
                    primaryStackLayout.Children.Add(App.Controls.HorizontalSpacer());
                    return primaryStackLayout;
                });
                // Hidden by default in effect: the panel shows only while
                // SelectedPaymentMethodType equals this method's type.
                itemLayout.Bind(IsVisibleProperty, "SelectedPaymentMethodType", paymentMethod, convert: (value, parameter) =>
                {
                    var pm = parameter as IPaymentMethod;
                    return pm != null && (PaymentMethodType) value == pm.PaymentMethodType;
                });

                return itemLayout;
            });

            return layout;
        }

        /// <summary>
        /// Same two-row pattern, keyed to the fixed value PaymentMethodType.NewCreditCard. The
        /// panel holds the name, number, expiry pickers, billing address editor and confirm button,
        /// all bound under the NewCreditCard path.
        /// </summary>
        protected Layout<View> NewCreditCard()
        {
            var layout = new StackLayout
            {
                Spacing = 0,
            };

            Func<string, Label> generateLabel = text =>
            {
                var label = App.Controls.SecondaryContentLabel(text);
                label.TextColor = App.Colors.Text;
                return label;
            };

            layout.Children.Add(() => new ListItemLayout
            {
                PrimaryIcon = new Image().Bind(Image.SourceProperty, "SelectedPaymentMethodType", convert: value =>
                {
                    string imageName = "icon_radiobutton_off.png";
                    if ((PaymentMethodType)value == PaymentMethodType.NewCreditCard)
                    {
                        imageName = "icon_radiobutton_on.png";
                    }
                    return imageName;
                }),
                PrimaryIconSize = IconSize.Half,
                PrimaryContent =
                {
                    generateLabel(Mobile.Core.Resources.Labels.NewCreditCard + "..."),
                },
                PrimaryGestures =
                {
                    GestureRecognizerFactory.AnimatedTapAsync(async view =>
                    {
                        ViewModel.SelectedPaymentMethodType = PaymentMethodType.NewCreditCard;
                    }),
                },
            });

            layout.Children.Add(() =>
            {
                var itemLayout = new ListItemLayout
                {
                    ForcePrimaryIconSpacing = true,
                };

                itemLayout.PrimaryContent.Add(() =>
                {
                    // Half-margin spacing separates the card fields, unlike the zero-spaced bank
                    // account form.
                    var primaryStackLayout = new StackLayout
                    {
                        Spacing = App.Layouts.Margin/2d,
                    };

                    primaryStackLayout.Children.Add(App.Controls.Entry(Mobile.Core.Resources.Labels.CreditCardName).Bind(Controls.FloatLabelEntry.TextProperty, "NewCreditCard.NameOnCard"));
                    primaryStackLayout.Children.Add(() =>
                    {
                        var stackLayout = new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Spacing = App.Layouts.Margin/2d,
                        };
                        stackLayout.Children.Add(() =>
                        {
                            // The number entry fills the horizontal row it sits in.
                            View cardNumberEntry = App.Controls.Entry(Mobile.Core.Resources.Labels.CreditCardNumber).Bind(Controls.FloatLabelEntry.TextProperty, "NewCreditCard.CardNumber");
                            cardNumberEntry.HorizontalOptions = LayoutOptions.FillAndExpand;
                            return cardNumberEntry;
                        });
                        return stackLayout;
                    });
                    primaryStackLayout.Children.Add(() =>
                    {
                        var stackLayout = new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Spacing = App.Layouts.Margin/2d,
                        };
                        stackLayout.Children.Add(() =>
                        {
                            // Month fills the remaining width while the year picker beside it
                            // keeps a fixed width.
                            View monthPicker = App.Controls.MonthsPicker(Mobile.Core.Resources.Labels.ExpirationMonth).Bind(Controls.FloatLabelPicker.SelectedValueProperty, "NewCreditCard.ExpirationMonth");
                            monthPicker.HorizontalOptions = LayoutOptions.FillAndExpand;
                            return monthPicker;
                        });
                        stackLayout.Children.Add(() =>
                        {
                            // Offers years from the current one through 20 years ahead; the fixed
                            // 80-unit width keeps it narrow next to the month picker.
                            var yearPicker = App.Controls.YearsPicker(yearsAfterCurrent: 20).Bind(Controls.FloatLabelPicker.SelectedValueProperty, "NewCreditCard.ExpirationYear");
                            yearPicker.WidthRequest = 80d;
                            yearPicker.HorizontalOptions = LayoutOptions.Fill;
                            return yearPicker;
                        });
                        return stackLayout;
                    });
                    primaryStackLayout.Children.Add(App.Controls.HorizontalSpacer());
                    // Receives the billing address object itself instead of a binding path, so
                    // ViewModel.NewCreditCard is dereferenced when this panel is built.
                    primaryStackLayout.Children.Add(new AddressEditor(ViewModel.NewCreditCard.BillingAddress, ViewModel.ShoppingContext));
                    primaryStackLayout.Children.Add(App.Controls.HorizontalSpacer());
                    // The command parameter is always NewCreditCard, telling ChooseOptionCommand
                    // to use the entered card.
                    primaryStackLayout.Children.Add(() => App.Controls.PrimaryButton(Mobile.Core.Resources.Labels.ChoosePaymentMethod).Bind(Button.CommandProperty, "ChooseOptionCommand").Bind(Button.CommandParameterProperty, "ChooseOptionCommand", PaymentMethodType.NewCreditCard, convert: (view, parameter) => (PaymentMethodType)parameter));
                    primaryStackLayout.Children.Add(App.Controls.HorizontalSpacer());

                    return primaryStackLayout;
                });

                // Visible only for NewCreditCard; selecting NewBankAccount, for example, hides
                // this panel and shows the bank account panel instead.
                itemLayout.Bind(IsVisibleProperty, "SelectedPaymentMethodType", convert: value => (PaymentMethodType) value == PaymentMethodType.NewCreditCard);
                
                return itemLayout;
            });

            return layout;
        }

        /// <summary>
        /// Mirrors NewCreditCard for PaymentMethodType.NewBankAccount, with four text entries bound
        /// under the NewBankAccount path and no spacing between them.
        /// </summary>
        protected Layout<View> NewBankAccount()
        {
            var layout = new StackLayout
            {
                Spacing = 0,
            };

            Func<string, Label> generateLabel = text =>
            {
                var label = App.Controls.SecondaryContentLabel(text);
                label.TextColor = App.Colors.Text;
                return label;
            };

            layout.Children.Add(() => new ListItemLayout
            {
                PrimaryIcon = new Image().Bind(Image.SourceProperty, "SelectedPaymentMethodType", convert: value =>
                {
                    string imageName = "icon_radiobutton_off.png";
                    if ((PaymentMethodType)value == PaymentMethodType.NewBankAccount)
                    {
                        imageName = "icon_radiobutton_on.png";
                    }
                    return imageName;
                }),
                PrimaryIconSize = IconSize.Half,
                PrimaryContent =
                {
                    generateLabel(Mobile.Core.Resources.Labels.NewBankAccount + "..."),
                },
                PrimaryGestures =
                {
                    GestureRecognizerFactory.AnimatedTapAsync(async view =>
                    {
                        ViewModel.SelectedPaymentMethodType = PaymentMethodType.NewBankAccount;
                    }),
                },
            });

            layout.Children.Add(() =>
            {
                var itemLayout = new ListItemLayout
                {
                    ForcePrimaryIconSpacing = true,
                };

                itemLayout.PrimaryContent.Add(() =>
                {
                    var primaryStackLayout = new StackLayout
                    {
                        Spacing = 0,
                    };

                    primaryStackLayout.Children.Add(App.Controls.Entry(Mobile.Core.Resources.Labels.BankName).Bind(Controls.FloatLabelEntry.TextProperty, "NewBankAccount.BankName"));
                    primaryStackLayout.Children.Add(App.Controls.Entry(Mobile.Core.Resources.Labels.NameOnBankAccount).Bind(Controls.FloatLabelEntry.TextProperty, "NewBankAccount.NameOnAccount"));
                    primaryStackLayout.Children.Add(App.Controls.Entry(Mobile.Core.Resources.Labels.BankRoutingNumber).Bind(Controls.FloatLabelEntry.TextProperty, "NewBankAccount.RoutingNumber"));
                    primaryStackLayout.Children.Add(App.Controls.Entry(Mobile.Core.Resources.Labels.BankAccountNumber).Bind(Controls.FloatLabelEntry.TextProperty, "NewBankAccount.AccountNumber"));
                    primaryStackLayout.Children.Add(App.Controls.HorizontalSpacer());
                    // As with the card form, the address object is taken from
                    // ViewModel.NewBankAccount when the panel is built.
                    primaryStackLayout.Children.Add(new AddressEditor(ViewModel.NewBankAccount.BillingAddress, ViewModel.ShoppingContext));
                    primaryStackLayout.Children.Add(App.Controls.HorizontalSpacer());
                    // Parameter is always NewBankAccount, so the command knows to use the entered
                    // account.
                    primaryStackLayout.Children.Add(() => App.Controls.PrimaryButton(Mobile.Core.Resources.Labels.ChoosePaymentMethod).Bind(Button.CommandProperty, "ChooseOptionCommand").Bind(Button.CommandParameterProperty, "ChooseOptionCommand", PaymentMethodType.NewBankAccount, convert: (view, parameter) => (PaymentMethodType)parameter));
                    primaryStackLayout.Children.Add(App.Controls.HorizontalSpacer());

                    return primaryStackLayout;
                });

                // Shown only while NewBankAccount is the selected type.
                itemLayout.Bind(IsVisibleProperty, "SelectedPaymentMethodType", convert: value => (PaymentMethodType) value == PaymentMethodType.NewBankAccount);

                return itemLayout;
            });

            return layout;
        }

        /// <summary>
        /// Runs on each appearance. It fetches only when the list is empty, so returning to the
        /// page reuses the loaded methods and rebuilds the layout from them.
        /// </summary>
        protected override async void OnAuthenticatedAppearing()
        {
            base.OnAuthenticatedAppearing();

            try
            {
                // An empty list, whether from the constructor or an earlier fetch that returned
                // nothing, triggers another fetch.
                if (ViewModel.PaymentMethods.Count == 0)
                    await ViewModel.GetCustomerPaymentMethodsAsync();
            }
            catch (Exception ex)
            {
                // Load errors are logged and shown as an alert, not rethrown, so the page still
                // gets built.
                this.LogWithAlert(ex, Mobile.Core.Resources.Labels.Error_LoadingListFailed);
            }

            // Runs whether or not the fetch succeeded; after a failure the page can still offer
            // the new-card and new-bank-account rows.
            BuildUI();
        }   
	}
}
