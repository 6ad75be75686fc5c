/*
 * Builds the visual row for one payment method in a list, and rebuilds it from scratch whenever
 * the cell's binding context changes. OnBindingContextChanged picks an icon and a set of bound
 * labels from two things: the runtime type of the bound item and whether that item is complete.
 * FormatPaymentType turns the item's PaymentMethodType into localized text through a converter on
 * the secondary label. Every label binds by property name, so each one reads from the same object
 * the cell was given.
 */
using System;
using System.Collections.Generic;
using Mobile.Core.Controls;
using Mobile.Core.Converters;
using Mobile.Core.Models;
using Xamarin.Forms;

namespace Mobile.Core.Views.Account.Cells
{
    class PaymentMethodListItemCell : ViewCell
    {
        /// <summary>
        /// Runs after the base handler, so BindingContext is already set. A new ListItemLayout
        /// replaces View each time, so no controls from a previous item carry over.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // A null context casts without error and matches neither type check below. The same
            // holds for any IPaymentMethod that is neither CreditCard nor BankAccount. In both
            // cases the layout gets no icon and no content. A non-null object that does not
            // implement IPaymentMethod throws at this cast.
            var paymentMethod = (IPaymentMethod)BindingContext;

            var layout = new ListItemLayout();
            var content = new List<View>();
            if (paymentMethod is CreditCard)
            {
                layout.PrimaryIcon = new Image { Source = "icon_creditcard.png" };

                // Complete cards show card number, flat expiration date and name on card, followed
                // by the type text. Incomplete cards show only the tap-to-add prompt above the
                // type text.
                if (paymentMethod.IsComplete)
                {
                    content.Add(App.Controls.PrimaryContentLabel().Bind(Label.TextProperty, "CardNumber"));
                    content.Add(App.Controls.PrimaryContentLabel().Bind(Label.TextProperty, "FlatExpirationDate"));
                    content.Add(App.Controls.PrimaryContentLabel().Bind(Label.TextProperty, "NameOnCard"));
                    // The converter casts the raw bound value to PaymentMethodType and hands it to
                    // FormatPaymentType, so the secondary label shows localized type text rather
                    // than the enum name.
                    content.Add(
                        App.Controls.SecondaryContentLabel()
                           .Bind(Label.TextProperty, new Binding
                                                     {
                                                         Path = "PaymentMethodType",
                                                         Converter = new ValueConverter<string>(value => FormatPaymentType((PaymentMethodType)value))
                                                     }));
                }
                else
                {
                    content.Add(App.Controls.TertiaryContentLabel(Resources.Labels.TapToAdd));
                    content.Add(
                        App.Controls.SecondaryContentLabel()
                           .Bind(Label.TextProperty, new Binding
                                                     {
                                                         Path = "PaymentMethodType",
                                                         Converter = new ValueConverter<string>(value => FormatPaymentType((PaymentMethodType)value))
                                                     }));
                }

                layout.PrimaryContent = content;
            }

            // Mirrors the card branch, with bank name, account number and account holder in place
            // of the card fields.
            if (paymentMethod is BankAccount)
            {
                layout.PrimaryIcon = new Image { Source = "icon_bank.png" };

                if (paymentMethod.IsComplete)
                {
                    content.Add(App.Controls.PrimaryContentLabel().Bind(Label.TextProperty, "BankName"));
                    content.Add(App.Controls.PrimaryContentLabel().Bind(Label.TextProperty, "AccountNumber"));
                    content.Add(App.Controls.PrimaryContentLabel().Bind(Label.TextProperty, "NameOnAccount"));
                    content.Add(
                        App.Controls.SecondaryContentLabel()
                           .Bind(Label.TextProperty, new Binding
                                                     {
                                                         Path = "PaymentMethodType",
                                                         Converter = new ValueConverter<string>(value => FormatPaymentType((PaymentMethodType)value))
                                                     }));
                }
                else
                {
                    content.Add(App.Controls.TertiaryContentLabel(Resources.Labels.TapToAdd));
                    content.Add(
                        App.Controls.SecondaryContentLabel()
                           .Bind(Label.TextProperty, new Binding
                                                     {
                                                         Path = "PaymentMethodType",
                                                         Converter = new ValueConverter<string>(value => FormatPaymentType((PaymentMethodType)value))
                                                     }));
                }

                layout.PrimaryContent = content;
            }

            View = layout;
        }

        /// <summary>
        /// Maps each listed PaymentMethodType to its localized resource string. Any value not
        /// listed falls to the default and yields a fixed English message rather than throwing.
        /// </summary>
        private string FormatPaymentType(PaymentMethodType value)
        {
            switch (value)
            {
                case PaymentMethodType.PrimaryCreditCard:
                    return Resources.PaymentType.PrimaryCreditCard;
                case PaymentMethodType.SecondaryCreditCard:
                    return Resources.PaymentType.SecondaryCreditCard;
                case PaymentMethodType.NewCreditCard:
                    return Resources.PaymentType.NewCreditCard;
                case PaymentMethodType.PrimaryBankAccount:
                    return Resources.PaymentType.PrimaryBankAccount;
                case PaymentMethodType.NewBankAccount:
                    return Resources.PaymentType.NewBankAccount;
                case PaymentMethodType.PrimaryWallet:
                    return Resources.PaymentType.PrimaryWallet;
                case PaymentMethodType.SecondaryWallet:
                    return Resources.PaymentType.SecondaryWallet;
                case PaymentMethodType.NewWallet:
                    return Resources.PaymentType.NewWallet;
                default:
                    return "No Payment Type Translation provided";
            }
        }
    }
}
