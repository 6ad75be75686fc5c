/*
 * Lets the user pick a payment method for an auto-order. The choices are a radio-style list of
 * saved methods or, when none are saved, forms for a new credit card or bank account. The
 * constructors show a loading placeholder and can seed the view model's method list or checkout
 * flag. On authenticated appearing, the page fetches saved methods if the list is empty and then
 * calls BuildUI to replace the placeholder. Each choice pairs a header row with a details row. The
 * header's radio icon and tap gesture read and write ViewModel.SelectedPaymentMethodType, and the
 * details row is bound visible only while that type matches. Each details row holds a button that
 * sends its type to ChooseOptionCommand, so all selection state lives on the view model.
 */
using System;
using Xamarin.Forms;
using System.Collections.Generic;
using Mobile.Core.Controls;
using Mobile.Core.Models;
using System.Linq;
using Mobile.Core.Gestures;
using Mobile.Core.ViewModels;

namespace Mobile.Core.Views
{
    /// <summary>
    /// ViewModel and the OnAuthenticatedAppearing hook come from the generic base page, which this
    /// class fills in with the chooser's layout.
    /// </summary>
    public class ChooseAutoOrderPaymentMethodView : AuthenticatedContentPage<ChooseAutoOrderPaymentMethodViewModel>
    {
        /// <summary>
        /// LoadingLayout stays as Content until OnAuthenticatedAppearing finishes and BuildUI
        /// replaces it; every other constructor chains here first.
        /// </summary>
        public ChooseAutoOrderPaymentMethodView()
        {
            Title = Mobile.Core.Resources.Labels.PaymentMethod;
            BackgroundColor = Color.White;
            Content = new LoadingLayout();
        }

        /// <summary>
        /// ToList gives BuildUI an indexable list with a Count. A non-empty input makes appearing
        /// skip the fetch, while an empty sequence still leads to a fetch because Count is 0.
        /// </summary>
        public ChooseAutoOrderPaymentMethodView(IEnumerable<IPaymentMethod> paymentMethods) : this()
        {
            ViewModel.PaymentMethods = paymentMethods.ToList();
        }

        /// <summary>
        /// Only sets the flag on the view model; the method list is left as the view model has it,
        /// so appearing fetches when it is empty.
        /// </summary>
        public ChooseAutoOrderPaymentMethodView(bool gotoCheckout) : this()
        {
            ViewModel.gotoCheckout = gotoCheckout;
        }

        /// <summary>
        /// Builds the whole page from the current view model state and assigns it to Content, so a
        /// later call discards the previous tree and any unsaved entry controls in it.
        /// </summary>
        protected void BuildUI()
        {
            var scrollView = new ScrollView()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var content = new StackLayout()
            {
                Spacing = 0,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            content.Children.Add(App.Controls.Subheader(Mobile.Core.Resources.Labels.PaymentMethods));

            for (var i = 0; i < ViewModel.PaymentMethods.Count; i++)
            {
                // Separators go only between saved methods, so three methods get two separators,
                // placed before the second and the third.
                if (i > 0)
                {
                    content.Children.Add(App.Controls.ListItemSeparator());
                }
                content.Children.Add(PaymentMethodOnFile(ViewModel.PaymentMethods[i]));
            }
            // The new-card and new-bank forms are offered only when no saved methods exist; with
            // at least one saved method they are not built at all.
            if (!ViewModel.PaymentMethods.Any())
            {
                content.Children.Add(NewCreditCard());
                content.Children.Add(App.Controls.ListItemSeparator());
                content.Children.Add(NewBankAccount());
            }

            scrollView.Content = content;

            Content = scrollView;
        }

        /// <summary>
        /// Builds a header row and a details row for one saved method, both keyed on its
        /// PaymentMethodType rather than on the instance, so two saved methods of the same type
        /// turn on and expand together.
        /// </summary>
        protected Layout<View> PaymentMethodOnFile(IPaymentMethod paymentMethod)
        {
            var content = new StackLayout() { Spacing = 0 };
            Func<string, Label> generateLabel = (text) => {
                var label = App.Controls.SecondaryContentLabel(text);
                label.TextColor = App.Colors.Text;
                return label;
            };
            
            // Picks the label text by runtime type. An object matching none of the three types
            // yields an empty list and a header with no text.
            Func<IPaymentMethod, List<View>> generatePrimaryContent = (data) => {
                var labels = new List<View>();
                var creditCard = data as Models.CreditCard;
                if (creditCard != null) {
                    // Shows the last four characters, for example "4111111111111111" gives "1111".
                    // A number shorter than four characters makes the start index negative, and
                    // Substring then throws ArgumentOutOfRangeException.
                    labels.Add(generateLabel(Mobile.Core.Resources.Labels.CardEndingIn + " " + creditCard.CardNumber.Substring(creditCard.CardNumber.Length - 4)));
                }
                var bankAccount = data as Models.BankAccount;
                if (bankAccount != null) {
                    labels.Add(generateLabel(string.Format("{0} " + Mobile.Core.Resources.Labels.AccountEndingIn + " {1}", bankAccount.BankName, bankAccount.AccountNumber.Substring(bankAccount.AccountNumber.Length - 4))));
                }
                var wallet = data as Models.Wallet;
                if (wallet != null) {
                    labels.Add(generateLabel(string.Format("{0} " + Mobile.Core.Resources.Labels.Wallet, wallet.WalletDescription)));
                }
                return labels;
            };

            content.Children.Add(new ListItemLayout 
            {
                PrimaryIcon = new Image()
                    .Bind(Image.SourceProperty, "SelectedPaymentMethodType", paymentMethod, convert: (value, parameter) => {
                        // The value is the bound SelectedPaymentMethodType and the parameter is
                        // this saved method; a parameter that is not an IPaymentMethod leaves the
                        // icon off.
                        var result = "icon_radiobutton_off.png";
                        var parameterPaymentMethod = parameter as IPaymentMethod;
                        if (parameterPaymentMethod != null && (PaymentMethodType)value == parameterPaymentMethod.PaymentMethodType)
                        {
                            result = "icon_radiobutton_on.png";
                        }
                        return result;
                    }),
                PrimaryIconSize = IconSize.Half,
                PrimaryContent = generatePrimaryContent(paymentMethod),
                PrimaryGestures = new List<IGestureRecognizer>
                {
                    GestureRecognizerFactory.AnimatedTapAsync(async (view) => {
                        // The tap only writes the type. The icon and the details row update
                        // through their bindings to SelectedPaymentMethodType, and the lambda
                        // awaits nothing.
                        ViewModel.SelectedPaymentMethodType = paymentMethod.PaymentMethodType;
                    })
                }
            });

            // The details row carries only the choose button and is visible while the selected
            // type equals this method's type, using the same comparison as the icon converter.
            content.Children.Add(new ListItemLayout 
            {
                ForcePrimaryIconSpacing = true,
                PrimaryContent = 
                {
                    () => 
                    {
                        var it = new StackLayout { Spacing = 0 };
                        // Both bindings use the ChooseOptionCommand path, but the parameter
                        // converter ignores the bound value and returns the supplied type, so the
                        // command always receives this method's PaymentMethodType.
                        it.Children.Add(() => App.Controls.PrimaryButton(Mobile.Core.Resources.Labels.ChoosePaymentMethod)
                            .Bind(Button.CommandProperty, "ChooseOptionCommand")
                            .Bind(Button.CommandParameterProperty, "ChooseOptionCommand", paymentMethod.PaymentMethodType, convert: (view, parameter) => (PaymentMethodType)parameter));
                        it.Children.Add(App.Controls.HorizontalSpacer());
                        return it;
                    }
                }
            }.Bind(VisualElement.IsVisibleProperty, "SelectedPaymentMethodType", paymentMethod, convert: (value, parameter) => {
                var parameterPaymentMethod = parameter as IPaymentMethod;
                return parameterPaymentMethod != null && (PaymentMethodType)value == parameterPaymentMethod.PaymentMethodType;
            }));

            return content;
        }

        /// <summary>
        /// Same header and details pattern as a saved method, keyed on the fixed NewCreditCard
        /// type, so the single-value converter needs no parameter.
        /// </summary>
        protected Layout<View> NewCreditCard()
        {
            var content = new StackLayout() { Spacing = 0 };
            Func<string, Label> generateLabel = (text) => {
                var label = App.Controls.SecondaryContentLabel(text);
                label.TextColor = App.Colors.Text;
                return label;
            };
            
            content.Children.Add(new ListItemLayout 
            {
                PrimaryIcon = new Image()
                    .Bind(Image.SourceProperty, "SelectedPaymentMethodType", convert: (value) => {
                        var result = "icon_radiobutton_off.png";
                        if ((PaymentMethodType)value == PaymentMethodType.NewCreditCard)
                        {
                            result = "icon_radiobutton_on.png";
                        }
                        return result;
                    }),
                PrimaryIconSize = IconSize.Half,
                PrimaryContent = new List<View> { generateLabel(Mobile.Core.Resources.Labels.NewCreditCard + "...") },
                PrimaryGestures = new List<IGestureRecognizer>
                {
                    GestureRecognizerFactory.AnimatedTapAsync(async (view) => {
                        ViewModel.SelectedPaymentMethodType = PaymentMethodType.NewCreditCard;
                    })
                }
            });

            content.Children.Add(new ListItemLayout 
            {
                ForcePrimaryIconSpacing = true,
                PrimaryContent = 
                {
                    () => 
                    {
                        // Half-margin spacing separates the card fields. The bank form below uses
                        // zero spacing instead.
                        var it = new StackLayout { Spacing = App.Layouts.Margin / 2 };
                        // The paths point into the view model's NewCreditCard object, so typed
                        // values go there rather than into any saved method.
                        it.Children.Add(App.Controls.Entry(Mobile.Core.Resources.Labels.CreditCardName).Bind(FloatLabelEntry.TextProperty, "NewCreditCard.NameOnCard"));
                        it.Children.Add(() =>
                        {
                            var horizontalPanel = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand, Spacing = App.Layouts.Margin / 2 };
                            horizontalPanel.Children.Add(() => {
                                var entry = App.Controls.Entry(Mobile.Core.Resources.Labels.CreditCardNumber).Bind(FloatLabelEntry.TextProperty, "NewCreditCard.CardNumber");
                                entry.HorizontalOptions = LayoutOptions.FillAndExpand;
                                return entry;
                            });
                            return horizontalPanel;
                        });
                        it.Children.Add(() =>
                        {
                            var horizontalPanel = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand, Spacing = App.Layouts.Margin / 2 };
                            horizontalPanel.Children.Add(() => {
                                var picker = App.Controls
                                    .MonthsPicker(Mobile.Core.Resources.Labels.ExpirationMonth)
                                        .Bind(FloatLabelPicker.SelectedValueProperty, "NewCreditCard.ExpirationMonth");
                                // Month is 1-based and SelectedIndex is 0-based, so in May (5)
                                // index 4 is selected. This matches the current month when the
                                // picker lists months from January in calendar order.
                                picker.SelectedIndex = DateTime.Now.Month - 1;
                                picker.HorizontalOptions = LayoutOptions.FillAndExpand;
                                return picker;
                            });
                            horizontalPanel.Children.Add(() => {
                                // Starts the year choices at the current year, with no label text
                                // passed.
                                var picker = App.Controls.YearsPicker(null, DateTime.Now.Year)
                                    .Bind(FloatLabelPicker.SelectedValueProperty, "NewCreditCard.ExpirationYear");
                                // The year picker keeps a fixed width of 80 while the month picker
                                // fills the remaining row width.
                                picker.WidthRequest = 80;
                                picker.HorizontalOptions = LayoutOptions.Fill;
                                return picker;
                            });
                            return horizontalPanel;
                        });
                        it.Children.Add(App.Controls.HorizontalSpacer());
                        // The editor receives the BillingAddress object itself when the row is
                        // built, not a binding. If the view model later replaces NewCreditCard,
                        // the editor keeps editing the old address.
                        it.Children.Add(new AddressEditor(ViewModel.NewCreditCard.BillingAddress, ViewModel.ShoppingContext));
                        it.Children.Add(App.Controls.HorizontalSpacer());
                        it.Children.Add(() => App.Controls.PrimaryButton(Mobile.Core.Resources.Labels.ChoosePaymentMethod)
                            .Bind(Button.CommandProperty, "ChooseOptionCommand")
                            .Bind(Button.CommandParameterProperty, "ChooseOptionCommand", PaymentMethodType.NewCreditCard, convert: (view, parameter) => (PaymentMethodType)parameter));
                        it.Children.Add(App.Controls.HorizontalSpacer());
                        return it;
                    }
                }
            }.Bind(VisualElement.IsVisibleProperty, "SelectedPaymentMethodType", convert: (value) => {
                // The form is shown only while NewCreditCard is the selected type.
                return (PaymentMethodType)value == PaymentMethodType.NewCreditCard;
            }));

            return content;
        }

        /// <summary>
        /// Mirrors NewCreditCard for a bank account: fixed NewBankAccount type, text entries bound
        /// into ViewModel.NewBankAccount, a billing address editor and a choose button.
        /// </summary>
        protected Layout<View> NewBankAccount()
        {
            var content = new StackLayout() { Spacing = 0 };
            Func<string, Label> generateLabel = (text) => {
                var label = App.Controls.SecondaryContentLabel(text);
                label.TextColor = App.Colors.Text;
                return label;
            };
            
            content.Children.Add(new ListItemLayout 
            {
                PrimaryIcon = new Image()
                    .Bind(Image.SourceProperty, "SelectedPaymentMethodType", convert: (value) => {
                        var result = "icon_radiobutton_off.png";
                        if ((PaymentMethodType)value == PaymentMethodType.NewBankAccount)
                        {
                            result = "icon_radiobutton_on.png";
                        }
                        return result;
                    }),
                PrimaryIconSize = IconSize.Half,
                PrimaryContent = new List<View> { generateLabel(Mobile.Core.Resources.Labels.NewBankAccount + "...") },
                PrimaryGestures = new List<IGestureRecognizer>
                {
                    GestureRecognizerFactory.AnimatedTapAsync(async (view) => {
                        ViewModel.SelectedPaymentMethodType = PaymentMethodType.NewBankAccount;
                    })
                }
            });

            content.Children.Add(new ListItemLayout 
            {
                ForcePrimaryIconSpacing = true,
                PrimaryContent = 
                {
                    () => 
                    {
                        var it = new StackLayout { Spacing = 0 };
                        it.Children.Add(App.Controls.Entry(Mobile.Core.Resources.Labels.BankName).Bind(FloatLabelEntry.TextProperty, "NewBankAccount.BankName"));
                        it.Children.Add(App.Controls.Entry(Mobile.Core.Resources.Labels.NameOnBankAccount).Bind(FloatLabelEntry.TextProperty, "NewBankAccount.NameOnAccount"));
                        it.Children.Add(App.Controls.Entry(Mobile.Core.Resources.Labels.BankRoutingNumber).Bind(FloatLabelEntry.TextProperty, "NewBankAccount.RoutingNumber"));
                        it.Children.Add(App.Controls.Entry(Mobile.Core.Resources.Labels.BankAccountNumber).Bind(FloatLabelEntry.TextProperty, "NewBankAccount.AccountNumber"));
                        it.Children.Add(App.Controls.HorizontalSpacer());
                        // Like the card form, the editor holds the BillingAddress instance taken
                        // at build time from ViewModel.NewBankAccount.
                        it.Children.Add(new AddressEditor(ViewModel.NewBankAccount.BillingAddress, ViewModel.ShoppingContext));
                        it.Children.Add(App.Controls.HorizontalSpacer());
                        it.Children.Add(() => App.Controls.PrimaryButton(Mobile.Core.Resources.Labels.ChoosePaymentMethod)
                            .Bind(Button.CommandProperty, "ChooseOptionCommand")
                            .Bind(Button.CommandParameterProperty, "ChooseOptionCommand", PaymentMethodType.NewBankAccount, convert: (view, parameter) => (PaymentMethodType)parameter));
                        it.Children.Add(App.Controls.HorizontalSpacer());
                        return it;
                    }
                }
            }.Bind(VisualElement.IsVisibleProperty, "SelectedPaymentMethodType", convert: (value) => {
                // The bank form is shown only while NewBankAccount is the selected type.
                return (PaymentMethodType)value == PaymentMethodType.NewBankAccount;
            }));

            return content;
        }

        /// <summary>
        /// The method is async void, so the try block is what catches a failed fetch. BuildUI runs
        /// after success or failure, and after a failure the page shows whatever list is present,
        /// which is the new-method forms when it is empty. Each appearance rebuilds the page but
        /// refetches only when the list is empty.
        /// </summary>
        protected async override void OnAuthenticatedAppearing()
        {
            base.OnAuthenticatedAppearing();
            try
            {
                if (ViewModel.PaymentMethods.Count == 0)
                {
                    await ViewModel.GetCustomerPaymentMethodsAsync();
                }
            }
            catch (Exception ex)
            {
                // Logs the exception and alerts the user with the list-loading error text, then
                // falls through to BuildUI.
                this.LogWithAlert(ex, Mobile.Core.Resources.Labels.Error_LoadingListFailed);
            }
            BuildUI();
        }
    }
}
