/*
 * Shows one auto-order as a scrolling page of read-only sections. The constructor stores the order
 * ID, sets the title and shows a loading placeholder. OnInitializing then awaits the view model's
 * load and only afterwards builds the highlights, items, payment, shipping and totals sections,
 * stacked with separators between them. Most rows bind to paths under "AutoOrder" and so follow
 * the binding context. The item list and the payment text are read from ViewModel.AutoOrder once,
 * at build time, which is why building has to wait until the load has finished. FrequencyLabel
 * turns a frequency type ID into a localized label and is internal static so other pages can call
 * it without an instance.
 */
using Mobile.Core.Models;
using Mobile.Core.ViewModels;
using System;
using System.Linq;
using System.Threading.Tasks;
using Mobile.Core.Controls;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Globalization;
using Mobile.Core.Converters;
using Mobile.Core.Resources;
using FrequencyTypes = TeltaLor.WebService.FrequencyTypes;

namespace Mobile.Core.Views
{
    public class AutoOrderDetailView : AuthenticatedContentPage<AutoOrderDetailViewModel>
    {
        public AutoOrderDetailView(int autoOrderID)
        {
            // The title below reads AutoOrderID back from the view model, so the ID has to be
            // stored first.
            ViewModel.AutoOrderID = autoOrderID;

            // The space goes in front of the format string, so it sits between the two parts. For
            // example, with AutoOrder "Auto Order", format "#{0}" and ID 42, the title is "Auto
            // Order #42".
            Title = Labels.AutoOrder + string.Format(" " + Labels.AutoOrderIDFormat, ViewModel.AutoOrderID);
            // This placeholder stays as the page content until OnInitializingSuccessAsync replaces
            // it with the scroll view.
            Content = new LoadingLayout();
        }

        /// <summary>
        /// Loads the order, then builds the page. A failure is routed to OnInitializingError.
        /// </summary>
        protected async override void OnInitializing()
        {
            base.OnInitializing();

            // The method is async void, so an exception cannot reach the caller. This try/catch is
            // the only place where a failed load or a failed layout build is handled.
            try
            {
                // This must finish before any section is built, because OrderDetails and Payments
                // dereference ViewModel.AutoOrder directly instead of binding to it.
                await ViewModel.GetAutoOrderAsync();

                await OnInitializingSuccessAsync();
            }
            catch (Exception ex)
            {
                // Any exception thrown while loading or building ends up here, including one from
                // a section builder.
                OnInitializingError(ex);
            }
        }

        protected async override Task OnInitializingSuccessAsync()
        {
            // Create layouts
            var scrollView = new ScrollView() { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
            var mainLayout = new StackLayout() { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Spacing = 0 };

            // The order of this list is the top-to-bottom order on screen.
            var sections = new List<View>();
            sections.Add(OrderHighlights());
            sections.Add(OrderDetails());
            sections.Add(Payments());
            sections.Add(ShippingAddress());
            sections.Add(OrderTotals());

            foreach (var section in sections)
            {
                // The count includes separators already added, so it is zero only before the first
                // section. Five sections therefore get four separators, one between each pair and
                // none above the first.
                if (mainLayout.Children.Count > 0)
                    mainLayout.Children.Add(App.Controls.Separator(0));
                mainLayout.Children.Add(section);
            }

            // The stack goes inside a ScrollView so that long item lists can scroll. Content is
            // swapped as the last step, replacing the loading placeholder.
            scrollView.Content = mainLayout;
            Content = scrollView;
        }

        /// <summary>
        /// Builds the summary rows at the top of the page. Each row is a DefinitionListLayout with
        /// a muted caption and a value bound under AutoOrder.
        /// </summary>
        public Layout<View> OrderHighlights()
        {
            var detailsLayout = new StackLayout() { Orientation = StackOrientation.Vertical, Spacing = 0 };
            detailsLayout.Padding = App.Layouts.Margin;

            detailsLayout.Children.Add(() =>
            {
                var nextRunDate = new DefinitionListLayout { Label = { Text = Labels.Next, TextColor = App.Colors.Muted } };
                // A null NextRunDate shows "---". Otherwise the date is shown relative to
                // DateTime.Now as read when the converter runs, so the text does not tick forward
                // on its own.
                nextRunDate.Value.Bind(Label.TextProperty, "AutoOrder.NextRunDate", value => value == null ? "---" : GlobalUtilities.GetFormattedTimeDifference((DateTime)value, DateTime.Now));
                return nextRunDate;
            });

            detailsLayout.Children.Add(() =>
            {
                var autoOrderID = new DefinitionListLayout();
                // Formatting with an empty string keeps only the literal text of the ID format, so
                // the caption shows the prefix and the bound value supplies the number.
                autoOrderID.Label.Text = Labels.AutoOrder + " " + string.Format(Labels.AutoOrderIDFormat, "");
                autoOrderID.Label.TextColor = App.Colors.Muted;
                autoOrderID.Value.SetBinding(Label.TextProperty, "AutoOrder.AutoOrderID");
                return autoOrderID;
            });

            detailsLayout.Children.Add(() =>
            {
                var frequency = new DefinitionListLayout { Label = { Text = Labels.Frequency, TextColor = App.Colors.Muted } };

                // The bound value is unboxed straight to int. Any ID that FrequencyLabel does not
                // recognise is shown as Labels.Unknown.
                frequency.Value.Bind(Label.TextProperty, "AutoOrder.FrequencyTypeID", id => FrequencyLabel((int)id));

                return frequency;
            });

            detailsLayout.Children.Add(() =>
            {
                var estimatedTotalLayout = new DefinitionListLayout { Label = { Text = Labels.EstimatedTotal, TextColor = App.Colors.Muted } };

                estimatedTotalLayout.Value.SetBinding(
                    Label.TextProperty,
                    new Binding
                    {
                        Path = "AutoOrder.Total",
                        Converter = new ValueConverter<string>(value =>
                        {
                            var estimatedTotal = (decimal)value;

                            // Currency is formatted with the market's culture, so 25.5 under
                            // "en-US" becomes "$25.50". The "{0}" wrapper passes the text through
                            // unchanged.
                            return string.Format("{0}", estimatedTotal.ToString("c", new CultureInfo(App.Identity.Market.CultureCode)));
                        })
                    });

                // The item count is added as an extra child after the total, so it reads like
                // "$25.50 (3 items)".
                estimatedTotalLayout.Children.Add(() =>
                {
                    var itemsQuantityLabel = new Label { TextColor = App.Colors.Muted };

                    itemsQuantityLabel.SetBinding(
                        Label.TextProperty,
                        new Binding
                        {
                            Path = "AutoOrder.Details",
                            Converter = new ValueConverter<string>(value =>
                            {
                                // Details is bound as a whole array, so the count is recomputed
                                // only when the Details property itself changes.
                                var details = (AutoOrderDetail[])value;
                                var itemsQty = 0;
                                var itemText = Labels.Items.ToLowerInvariant();

                                if (details != null)
                                {
                                    // Quantities are summed and then converted to int. Quantities
                                    // 2 and 1 give 3 with the plural word. A sum of exactly 1
                                    // switches to the singular word. Null details leave the count
                                    // at 0 with the plural word.
                                    itemsQty = Convert.ToInt32(details.Sum(d => d.Quantity));

                                    if (itemsQty == 1)
                                    {
                                        itemText = Labels.Item.ToLowerInvariant();
                                    }
                                }

                                // The leading space separates the count from the total. N0 adds
                                // group separators, so 1200 shows as "1,200".
                                return string.Format(" ({0:N0} {1})", itemsQty, itemText);

                            })
                        });

                    return itemsQuantityLabel;
                });

                return estimatedTotalLayout;
            });

            detailsLayout.Children.Add(() =>
            {
                var bvLayout = new DefinitionListLayout { Label = { Text = Labels.BV, TextColor = App.Colors.Muted } };
                // Both the BV row and the CV row below take their number format from resource
                // strings, so the display format changes with the localization.
                bvLayout.Value.SetBinding(Label.TextProperty, new Binding { Path = "AutoOrder.BusinessVolumeTotal", StringFormat = Labels.BVFormat });

                return bvLayout;
            });

            detailsLayout.Children.Add(() =>
            {
                var cvLayout = new DefinitionListLayout { Label = { Text = Labels.CV, TextColor = App.Colors.Muted } };
                cvLayout.Value.SetBinding(Label.TextProperty, new Binding { Path = "AutoOrder.CommissionableVolumeTotal", StringFormat = Labels.CVFormat });

                return cvLayout;
            });
            return detailsLayout;
        }

        public Layout<View> OrderDetails()
        {
            // The details are read once here rather than bound, so later changes to
            // AutoOrder.Details do not rebuild this list.
            var items = ViewModel.AutoOrder.Details;

            var detailLayout = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Padding = 0
            };

            detailLayout.Children.Add(App.Controls.Subheader(Labels.Items));

            // Null and empty arrays are handled the same way: a single centered message and an
            // early return, with no item rows.
            if (items == null || items.Length == 0)
            {
                detailLayout.Children.Add(() => new Label
                 {
                     Text = Labels.NoItemsFoundOnOrder,
                     HorizontalOptions = LayoutOptions.FillAndExpand,
                     HorizontalTextAlignment = TextAlignment.Center
                 });

                return detailLayout;
            }

            // Since C# 5 each foreach iteration has its own detail variable, so every lambda below
            // captures its own item.
            foreach (var detail in items)
            {
                // Built outside the lambda so its text color can be set before the row captures
                // it.
                var itemDescription = App.Controls.SecondaryContentLabel(detail.ItemDescription, lines: 1, allowMultilines: false);
                itemDescription.TextColor = App.Colors.Text;

                detailLayout.Children.Add(() =>
                {
                    return new ListItemLayout
                    {
                        PrimaryIcon = new Image
                        {
                            Source = !string.IsNullOrEmpty(detail.ImageUrl)
                                ? ImageSource.FromUri(new Uri(detail.ImageUrl))
                                : "icon_missingimage.png"
                        },
                        PrimaryContent = new List<View>
                        {
                            itemDescription,
                            App.Controls.SecondaryContentLabel(string.Format(Labels.ItemQuantityFormat, detail.Quantity), lines: 1, allowMultilines: false)
                        },
                        SecondaryContent = App.Controls.SecondaryContentLabel(
                                string.Format("{0}", detail.PriceTotal.ToString("c", new CultureInfo(App.Identity.Market.CultureCode))),
                                lines: 1, allowMultilines: false),
                        SecondaryContentWidth = 80
                    };
                });
            }

            return detailLayout;
        }

        public Layout<View> Payments()
        {
            var mainLayout = new StackLayout { Spacing = 0 };
            mainLayout.Padding = App.Layouts.Margin;
            mainLayout.Children.Add(App.Controls.SubheaderLabel(Labels.PaymentMethod));

            mainLayout.Children.Add(App.Controls.HorizontalSpacer(App.Layouts.Margin));

            // The payment method is read once at build time, like the item list.
            var paymentMethod = ViewModel.AutoOrder.PaymentMethod;

            if (paymentMethod != null)
            {
                var labelText = Labels.Unknown;

                // Each case casts the payment method to the subtype that matches its payment type
                // and reads that subtype's display field. Primary and secondary variants share a
                // case.
                switch (paymentMethod.AutoOrderPaymentType)
                {
                    case AutoOrderPaymentType.PrimaryCreditCard:
                    case AutoOrderPaymentType.SecondaryCreditCard:
                        var creditCard = paymentMethod as CreditCard;

                        // The stored CardNumber is inserted into the "ending in" format. The same
                        // applies to AccountNumber for bank accounts.
                        labelText = string.Format(Labels.PaymentMethod_CreditCardEndingInXFormat, creditCard.CardNumber);
                        break;
                    case AutoOrderPaymentType.CheckingAccount:
                        var bankAccount = paymentMethod as BankAccount;

                        labelText = string.Format(Labels.PaymentMethod_BankAccountEndingInXFormat, bankAccount.AccountNumber);
                        break;
                    case AutoOrderPaymentType.SecondaryWalletAccount:
                    case AutoOrderPaymentType.PrimaryWalletAccount:
                        var wallet = paymentMethod as Wallet;

                        labelText = wallet.WalletDescription;
                        break;
                    default:
                        // A payment type without its own case shows the enum member's name as it
                        // is, not a localized label.
                        labelText = paymentMethod.AutoOrderPaymentType.ToString();
                        break;
                }

                // labelText is fixed by the time the lambda runs, so the label shows the text
                // chosen by the switch.
                mainLayout.Children.Add(() =>
                {
                    var paymentMethodLabel = App.Controls.SecondaryContentLabel(labelText, lines: 1, allowMultilines: false);
                    paymentMethodLabel.TextColor = App.Colors.Text;

                    return paymentMethodLabel;
                });
            }
            else
            {
                // With no payment method, a muted, centered message takes the place of the payment
                // line.
                mainLayout.Children.Add(new Label
                    {
                        Text = Labels.NoPaymentMethodFound,
                        TextColor = App.Colors.Muted,
                        HorizontalTextAlignment = TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    });
            }

            return mainLayout;
        }

        /// <summary>
        /// Shows the recipient as three bound lines: full name, address, then city/state/zip, all
        /// under a subheader and spacer.
        /// </summary>
        public Layout<View> ShippingAddress()
        {
            var shippingLayout = new StackLayout() { Spacing = 0 };
            shippingLayout.Padding = App.Layouts.Margin;
            shippingLayout.Children.Add(App.Controls.SubheaderLabel(Labels.ShippingAddress));

            shippingLayout.Children.Add(App.Controls.HorizontalSpacer(App.Layouts.Margin));
            shippingLayout.Children.Add(() =>
            {
                var recepientFullName = new Label();
                recepientFullName.SetBinding(Label.TextProperty, "AutoOrder.Recipient.FullName");
                return recepientFullName;
            });

            shippingLayout.Children.Add(() =>
            {
                var recepientAddress = new Label();
                recepientAddress.SetBinding(Label.TextProperty, "AutoOrder.Recipient.AddressDisplay");
                return recepientAddress;
            });

            shippingLayout.Children.Add(() =>
            {
                var recepientAddress2 = new Label();
                recepientAddress2.SetBinding(Label.TextProperty, "AutoOrder.Recipient.CityStateZip");
                return recepientAddress2;
            });

            return shippingLayout;
        }

        /// <summary>
        /// In every row, the caption fills the available width and the value is end-aligned, so all
        /// amounts line up on the right edge. The subtotal, shipping, tax and total rows use
        /// CurrencySignConverter rather than the culture formatting used in OrderHighlights.
        /// </summary>
        public Layout<View> OrderTotals()
        {
            var orderTotals = new StackLayout { Spacing = 0 };
            orderTotals.Padding = App.Layouts.Margin;
            orderTotals.Children.Add(App.Controls.SubheaderLabel(Labels.OrderTotals));
            orderTotals.Children.Add(App.Controls.HorizontalSpacer(App.Layouts.Margin));


            orderTotals.Children.Add(() =>
            {
                var subtotalLayout = new DefinitionListLayout { Label = { Text = Labels.Items } };
                subtotalLayout.Label.HorizontalOptions = LayoutOptions.FillAndExpand;
                subtotalLayout.Value.HorizontalTextAlignment = TextAlignment.End;
                subtotalLayout.Value.SetBinding(Label.TextProperty, new Binding { Path = "AutoOrder.SubTotal", Converter = new CurrencySignConverter() });

                return subtotalLayout;
            });

            orderTotals.Children.Add(() =>
            {
                var shippingLayout = new DefinitionListLayout { Label = { Text = Labels.ShippingTotal } };
                shippingLayout.Label.HorizontalOptions = LayoutOptions.FillAndExpand;
                shippingLayout.Value.HorizontalTextAlignment = TextAlignment.End;
                shippingLayout.Value.SetBinding(Label.TextProperty, new Binding { Path = "AutoOrder.ShippingTotal", Converter = new CurrencySignConverter() });

                return shippingLayout;
            });

            orderTotals.Children.Add(() =>
            {
                var taxLayout = new DefinitionListLayout { Label = { Text = Labels.TaxTotal } };
                taxLayout.Label.HorizontalOptions = LayoutOptions.FillAndExpand;
                taxLayout.Value.HorizontalTextAlignment = TextAlignment.End;
                taxLayout.Value.SetBinding(Label.TextProperty, new Binding { Path = "AutoOrder.TaxTotal", Converter = new CurrencySignConverter() });

                return taxLayout;
            });

            orderTotals.Children.Add(() =>
            {
                var estimatedTotalLayout = new DefinitionListLayout { Label = { Text = Labels.EstimatedTotal } };
                estimatedTotalLayout.Label.HorizontalOptions = LayoutOptions.FillAndExpand;
                // The estimated total is the emphasized row, with large bold text and the primary
                // color on the value. The BV and CV rows below use medium bold.
                estimatedTotalLayout.Label.Font = Font.SystemFontOfSize(NamedSize.Large, FontAttributes.Bold);
                estimatedTotalLayout.Label.TextColor = Color.Default; 
                estimatedTotalLayout.Value.Font = Font.SystemFontOfSize(NamedSize.Large, FontAttributes.Bold);
                estimatedTotalLayout.Value.TextColor = App.Colors.Primary;
                estimatedTotalLayout.Value.HorizontalTextAlignment = TextAlignment.End;

                // This binds to the same AutoOrder.Total path as the highlights row, but formats
                // it through a different converter.
                estimatedTotalLayout.Value.SetBinding(
                    Label.TextProperty,
                    new Binding { Path = "AutoOrder.Total", Converter = new CurrencySignConverter() });

                return estimatedTotalLayout;
            });

            orderTotals.Children.Add(() =>
            {
                // Unlike the highlights versions, these BV and CV captions use the default color
                // instead of the muted one.
                var bvLayout = new DefinitionListLayout { Label = { Text = Labels.BV } };
                bvLayout.Label.HorizontalOptions = LayoutOptions.FillAndExpand;
                bvLayout.Label.Font = Font.SystemFontOfSize(NamedSize.Medium, FontAttributes.Bold);
                bvLayout.Label.TextColor = Color.Default;
                bvLayout.Value.Font = Font.SystemFontOfSize(NamedSize.Medium, FontAttributes.Bold);
                bvLayout.Value.HorizontalTextAlignment = TextAlignment.End;
                bvLayout.Value.SetBinding(Label.TextProperty, new Binding { Path = "AutoOrder.BusinessVolumeTotal", StringFormat = Labels.BVFormat });

                return bvLayout;
            });

            orderTotals.Children.Add(() =>
            {
                var cvLayout = new DefinitionListLayout { Label = { Text = Labels.CV } };
                cvLayout.Label.HorizontalOptions = LayoutOptions.FillAndExpand;
                cvLayout.Label.Font = Font.SystemFontOfSize(NamedSize.Medium, FontAttributes.Bold);
                cvLayout.Label.TextColor = Color.Default;
                cvLayout.Value.Font = Font.SystemFontOfSize(NamedSize.Medium, FontAttributes.Bold);
                cvLayout.Value.HorizontalTextAlignment = TextAlignment.End;
                cvLayout.Value.SetBinding(Label.TextProperty, new Binding { Path = "AutoOrder.CommissionableVolumeTotal", StringFormat = Labels.CVFormat });

                return cvLayout;
            });

            return orderTotals;
        }

        /// <summary>
        /// The label of an autoship frequency type ID; the autoship review page offers the same.
        /// </summary>
        internal static string FrequencyLabel(int id)
        {
            // The ID is compared with each FrequencyTypes member cast to int. For example, an ID
            // equal to (int)FrequencyTypes.Monthly returns Labels.Monthly.
            switch (id)
            {
                case (int)FrequencyTypes.Weekly:
                    // Weekly
                    return Labels.Weekly;
                case (int)FrequencyTypes.BiWeekly:
                    // Every 2 weeks
                    return Labels.EveryTwoWeeks;
                case (int)FrequencyTypes.EveryFourWeeks:
                    return Labels.Every4Weeks;
                case (int)FrequencyTypes.EverySixWeeks:
                    return Labels.Every6Weeks;
                case (int)FrequencyTypes.EveryEightWeeks:
                    return Labels.Every8Weeks;
                case (int)FrequencyTypes.EveryTwelveWeeks:
                    return Labels.Every12Weeks;
                case (int)FrequencyTypes.Monthly:
                    // Monthly
                    return Labels.Monthly;
                case (int)FrequencyTypes.BiMonthly:
                    // Bi-Monthly
                    return Labels.BiMonthly;
                case (int)FrequencyTypes.Quarterly:
                    // Quarterly
                    return Labels.Quarterly;
                case (int)FrequencyTypes.SemiYearly:
                    // Semi-Annually
                    return Labels.SemiAnnually;
                case (int)FrequencyTypes.Yearly:
                    return Labels.Yearly;
                // Any ID with no matching case, including values the enum does not define, maps to
                // Labels.Unknown instead of throwing.
                default:
                    return Labels.Unknown;
            }
        }
    }
}
