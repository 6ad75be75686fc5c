/*
 * Builds a read-only order detail page. The constructor sets the order ID and shows a loading
 * placeholder. OnInitializing then fetches the order through the view model and replaces the
 * placeholder with a scrolling stack of five sections separated by rules. Most values are shown
 * through bindings whose paths start at "Order" and resolve against the page's inherited binding
 * context. The item and payment lists instead read ViewModel.Order once and build one row per
 * element. The fetch must finish before OnInitializingSuccessAsync runs, because OrderDetails and
 * Payments dereference ViewModel.Order while they build.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Mobile.Core.Controls;
using Mobile.Core.Converters;
using Mobile.Core.Models;
using Mobile.Core.Resources;
using Mobile.Core.ViewModels;
using Xamarin.Forms;

namespace Mobile.Core.Views
{
    /// <summary>
    /// The base page, parameterised with OrderDetailViewModel, provides the ViewModel property and
    /// the initializing hooks that this class overrides.
    /// </summary>
    public class OrderDetailView : AuthenticatedContentPage<OrderDetailViewModel>
    {
        /// <summary>
        /// The ID is stored on the view model first, so the title formatted here and the later
        /// GetOrderAsync call both use it. The real content replaces LoadingLayout only after the
        /// order loads.
        /// </summary>
        public OrderDetailView(int orderID)
        {
            // Bind to the View Model
            ViewModel.OrderID = orderID;

            // Default the title
            Title = Labels.Order + " " + string.Format(Labels.OrderIDFormat, ViewModel.OrderID);
            
            // Default the content
            Content = new LoadingLayout();
        }

        /// <summary>
        /// As an async void override, this method returns no Task for a caller to await or observe.
        /// That is why the fetch and the page build sit together in one try block.
        /// </summary>
        protected override async void OnInitializing()
        {
            // Base initialization runs first and synchronously, before the first await yields
            // control.
            base.OnInitializing();

            // A failure here is passed to OnInitializingError.
            try
            {
                // Get the order
                await ViewModel.GetOrderAsync();

                // Finish initializing
                await OnInitializingSuccessAsync();

            }
            catch (Exception ex)
            {
                // This path is reached by a failed fetch and also by a failure while building the
                // sections, such as an image URL that cannot be parsed or a market culture code
                // that CultureInfo rejects.
                OnInitializingError(ex);
            }
        }

        /// <summary>
        /// Builds every section from the already loaded order and swaps it in as the page content,
        /// so the loading placeholder stays visible until this method assigns Content.
        /// </summary>
        protected override async Task OnInitializingSuccessAsync()
        {
            // Holder for page contents
            var mainContent = new ScrollView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            // Define our page layout
            var layout = new StackLayout
            {
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            // The order of this list is the on-screen order from top to bottom. Each method
            // returns a self-contained layout and none depends on another's result.
            var views = new List<View>()
            {
                // Define each block of content
                OrderHighlights(),
                OrderDetails(),
                Payments(),
                ShippingAddress(),
                OrderTotals(),
            };

            foreach (var view in views)
            {
                // A separator is added before every view except the first, so separators appear
                // only between sections: five sections give five content children plus four
                // separators, nine children in all.
                if (layout.Children.Count > 0)
                {
                    // Add bottom border
                    layout.Children.Add(App.Controls.Separator());
                }

                layout.Children.Add(view);
            }

            // Bind content
            mainContent.Content = layout;
            // Assigning Content last replaces the LoadingLayout from the constructor in one step,
            // after the whole tree is built.
            Content = mainContent;
        }

        /// <summary>
        /// Summary block of caption/value rows. Each value is bound rather than copied, so it
        /// follows the Order path through the inherited binding context.
        /// </summary>
        public Layout<View> OrderHighlights()
        {
            // Define the layout
            var layout = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                Padding = App.Layouts.Margin,
            };

            // Build out layout
            layout.Children.Add(() =>
            {
                // The nested initializer sets properties on the DefinitionListLayout's existing
                // Label rather than creating a new one; the companion Value label receives the
                // binding.
                var linkLayout = new DefinitionListLayout()
                {
                    Label =
                    {
                        Text = Labels.OrderDate,
                        TextColor = App.Colors.Muted,
                    }
                };

                // StringFormat applies the shared month-day-year pattern to the bound date when
                // the binding fills the label.
                linkLayout.Value.SetBinding(Label.TextProperty, new Binding
                {
                    Path = "Order.OrderDate",
                    StringFormat = DateTimes.MonthDayYearFormat
                });

                return linkLayout;
            });

            layout.Children.Add(() =>
            {
                var linkLayout = new DefinitionListLayout();
                // The order-ID format gets no argument here, because the number itself goes into
                // the value label through the binding below.
                linkLayout.Label.Text = Labels.Order + " " + string.Format(Labels.OrderIDFormat, "");
                linkLayout.Label.TextColor = App.Colors.Muted;
                linkLayout.Value.SetBinding(Label.TextProperty, "Order.OrderID");

                return linkLayout;
            });

            layout.Children.Add(() =>
            {
                var linkLayout = new DefinitionListLayout()
                {
                    Label =
                    {
                        Text = Labels.OrderStatus,
                        TextColor = App.Colors.Muted,
                    }
                };

                // The path walks into the nested status object and shows its description text.
                linkLayout.Value.SetBinding(Label.TextProperty, "Order.OrderStatus.OrderStatusDescription");

                return linkLayout;
            });

            layout.Children.Add(() =>
            {
                // Define layout
                var linkLayout = new DefinitionListLayout()
                {
                    Label =
                    {
                        Text = Labels.OrderTotal,
                        TextColor = App.Colors.Muted,
                    }
                };

                // CurrencySignConverter turns the bound total into displayed currency text; every
                // money amount bound on this page uses the same converter.
                linkLayout.Value.SetBinding(Label.TextProperty, new Binding
                {
                    Path = "Order.Total",
                    Converter = new CurrencySignConverter()
                });

                // A second label is appended after the value, so the row shows the total followed
                // by an item count in parentheses.
                linkLayout.Children.Add(() =>
                {
                    var quantityLabel = new Label
                    {
                        TextColor = App.Colors.Muted
                    };

                    quantityLabel.SetBinding(Label.TextProperty, new Binding
                    {
                        Path = "Order.Details",
                        Converter = new ValueConverter<string>(value =>
                        {
                            // The converter receives the bound Order.Details value and casts it
                            // straight to an OrderDetail array.
                            Models.OrderDetail[] orderDetails = (Models.OrderDetail[]) value;

                            // Default
                            var units = 0;

                            // Calculate the sum of items
                            var itemLabel = Labels.Items.ToLowerInvariant();

                            // With no details array, the count stays at zero and the lowercased
                            // plural label is used.
                            if (orderDetails != null)
                            {
                                // Quantities across all lines are summed and converted to an int;
                                // the conversion throws if the sum lies outside the int range.
                                units = Convert.ToInt32(orderDetails.Sum(c => c.Quantity));

                                // Only a total of exactly one switches to the singular word; zero
                                // and anything above one keep the plural. For example, quantities
                                // 2 and 3 give 5 and the plural.
                                if (units == 1)
                                {
                                    // Use singular
                                    itemLabel = Labels.Item.ToLowerInvariant();
                                }
                            }

                            // N0 prints the count with group separators and no decimals in the
                            // current culture, so 1234 units appear as 1,234 in an English
                            // culture, wrapped in parentheses with a leading space.
                            return string.Format(" ({0:N0} {1})", units, itemLabel);
                        })
                    });

                    return quantityLabel;
                });

                return linkLayout;
            });

            layout.Children.Add(() =>
            {
                var linkLayout = new DefinitionListLayout()
                {
                    Label =
                    {
                        Text = Labels.BV,
                        TextColor = App.Colors.Muted,
                    }
                };

                // Labels.BVFormat is applied as a format string to the bound business-volume
                // total; the CV row below does the same with its own format.
                linkLayout.Value.SetBinding(Label.TextProperty, new Binding
                {
                    Path = "Order.BusinessVolumeTotal",
                    StringFormat = Labels.BVFormat
                });

                return linkLayout;
            });

            layout.Children.Add(() =>
            {
                var linkLayout = new DefinitionListLayout()
                {
                    Label =
                    {
                        Text = Labels.CV,
                        TextColor = App.Colors.Muted,
                    }
                };
                
                linkLayout.Value.SetBinding(Label.TextProperty, new Binding
                {
                    Path = "Order.CommissionableVolumeTotal",
                    StringFormat = Labels.CVFormat
                });

                return linkLayout;
            });

            return layout;
        }

        /// <summary>
        /// Unlike the highlights, the item rows are built from a snapshot of
        /// ViewModel.Order.Details taken here. They do not update if the order changes later, and
        /// ViewModel.Order must already be set when this runs.
        /// </summary>
        public Layout<View> OrderDetails()
        {
            // Get the order
            var orderDetails = ViewModel.Order.Details;

            // Define the layout
            var layout = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Padding = 0
            };

            // Add header
            layout.Children.Add(App.Controls.Subheader(Labels.Items));
            
            // A null array and an empty array both fall through to a single centered message
            // instead of rows.
            if (orderDetails != null && orderDetails.Length > 0)
            {
                // Add items
                foreach (var detail in orderDetails)
                {
                    // The description label is limited to one line and recoloured to the main text
                    // colour, while the quantity and price labels keep the defaults from
                    // SecondaryContentLabel.
                    var itemDescription = App.Controls.SecondaryContentLabel(detail.ItemDescription, allowMultilines: false);
                    itemDescription.TextColor = App.Colors.Text;

                    // The factory closes over the current detail; a C# foreach variable is fresh
                    // on each iteration, so each row keeps its own item even if the factory runs
                    // later.
                    layout.Children.Add(() =>
                    {
                        // A non-empty ImageUrl is parsed with new Uri, which throws for strings
                        // that are not absolute URIs, while null or empty falls back to the
                        // bundled missing-image file. The price uses the "c" format in the
                        // market's culture rather than the device culture, inside a fixed 80-unit
                        // column.
                        var listItemLayout = new ListItemLayout()
                        {
                            PrimaryIcon = new Image
                            {
                                Source = !string.IsNullOrEmpty(detail.ImageUrl)
                                    ? ImageSource.FromUri(new Uri(detail.ImageUrl))
                                    : "icon_missingimage.png"
                            },
                            PrimaryContent = new List<View>()
                            {
                                itemDescription,
                                App.Controls.SecondaryContentLabel(string.Format(Labels.ItemQuantityFormat, detail.Quantity), allowMultilines: false),
                            },
                            SecondaryContent = App.Controls.SecondaryContentLabel(string.Format("{0}",
                                detail.PriceTotal.ToString("c", new CultureInfo(App.Identity.Market.CultureCode))), allowMultilines: false),
                            SecondaryContentWidth = 80,
                        };


                        return listItemLayout;
                    });
                }
            }
            else
            {
                // Empty-state row; its text is fixed, not bound.
                layout.Children.Add(() => new Label()
                {
                    Text = Labels.NoItemsFoundOnOrder,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                });
            }
            return layout;
        }

        /// <summary>
        /// Lists each payment with a description on the left and its bound amount on the right, or
        /// a muted message when there are none. Like OrderDetails, it reads ViewModel.Order once
        /// when called.
        /// </summary>
        public Layout<View> Payments()
        {
            // Define the layout
            var layout = new StackLayout()
            {
                Spacing = 0,
                Padding = App.Layouts.Margin,
            };

            layout.Children.Add(App.Controls.SubheaderLabel(Labels.Payments));
            layout.Children.Add(App.Controls.HorizontalSpacer(App.Layouts.Margin));

            // Get the order
            var payments = ViewModel.Order.Payments;

            if (payments != null && payments.Length > 0)
            {
                // Add each payment
                foreach (var payment in payments)
                {
                    var labelText = Labels.Unknown;

                    // Four known type IDs map to fixed labels, and the card label is formatted
                    // from the stored card number. Any other ID uses the description on the
                    // payment's PaymentType, which must then be non-null.
                    switch (payment.PaymentTypeID)
                    {
                        case PaymentTypes.Cash:
                            labelText = Labels.PaymentMethod_Cash;
                            break;
                        case PaymentTypes.Card:
                            labelText = string.Format(Labels.PaymentMethod_CreditCardEndingInXFormat, payment.CreditCardNumber);
                            break;
                        case PaymentTypes.Check:
                            labelText = Labels.PaymentMethod_Check;
                            break;
                        case PaymentTypes.Credit:
                            labelText = Labels.PaymentMethod_Credit;
                            break;
                        default:
                            labelText = payment.PaymentType.PaymentTypeDescription;
                            break;
                    }

                    // Create layout
                    layout.Children.Add(() =>
                    {
                        var linkableLayout = new DefinitionListLayout();

                        // iOS rows get a fixed 28-unit height; on other platforms the row is sized
                        // from its content.
                        if (Device.OS == TargetPlatform.iOS)
                        {
                            linkableLayout.HeightRequest = 28;
                        }

                        linkableLayout.Label.Text = labelText;
                        linkableLayout.Label.HorizontalOptions = LayoutOptions.FillAndExpand;
                        linkableLayout.Value.HorizontalTextAlignment = TextAlignment.End;
                        // Setting the value's binding context to this payment makes the path
                        // "Amount" resolve against the payment itself, not against the page-level
                        // context that the "Order." paths use.
                        linkableLayout.Value.BindingContext = payment;
                        linkableLayout.Value.SetBinding(Label.TextProperty, new Binding
                        {
                            Path = "Amount",
                            Converter = new CurrencySignConverter()
                        });

                        return linkableLayout;
                    });
                }
            }
            else
            {
                // This label is added directly rather than through a factory, and it still
                // produces a single centered row.
                layout.Children.Add(new Label()
                {
                    Text = Labels.NoPaymentsFound,
                    TextColor = App.Colors.Muted,
                    HorizontalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                });
            }

            return layout;
        }

        /// <summary>
        /// Three stacked labels under a subheader, bound to the recipient's full name, address line
        /// and city/state/zip.
        /// </summary>
        public Layout<View> ShippingAddress()
        {
            // Define the layout
            var layout = new StackLayout()
            {
                Spacing = 0,
                Padding = App.Layouts.Margin,
            };

            // Build out layout
            layout.Children.Add(App.Controls.SubheaderLabel(Labels.ShippingAddress));
            layout.Children.Add(App.Controls.HorizontalSpacer(App.Layouts.Margin));

            layout.Children.Add(() =>
            {
                var label = new Label();
                label.SetBinding(Label.TextProperty, "Order.Recipient.FullName");

                return label;
            });

            layout.Children.Add(() =>
            {
                var label = new Label();
                label.SetBinding(Label.TextProperty, "Order.Recipient.AddressDisplay");

                return label;
            });

            layout.Children.Add(() =>
            {
                var label = new Label();
                label.SetBinding(Label.TextProperty, "Order.Recipient.CityStateZip");

                return label;
            });

            return layout;
        }

        /// <summary>
        /// Totals table: subtotal, shipping, tax, the emphasized grand total, then BV and CV. Each
        /// row pairs a caption that expands to fill the width with a value aligned to the end,
        /// which pushes every number to the right edge.
        /// </summary>
        public Layout<View> OrderTotals()
        {
            // Define the layout
            var layout = new StackLayout()
            {
                Spacing = 0,
                Padding = App.Layouts.Margin,
            };

            // Build out layout
            layout.Children.Add(App.Controls.SubheaderLabel(Labels.OrderTotals));
            layout.Children.Add(App.Controls.HorizontalSpacer(App.Layouts.Margin));

            // The row captioned with the items label shows Order.SubTotal, not a count.
            layout.Children.Add(() =>
            {
                var linkableLayout = new DefinitionListLayout()
                {
                    Label =
                    {
                        Text = Labels.Items
                    },
                };
                linkableLayout.Label.HorizontalOptions = LayoutOptions.FillAndExpand;
                linkableLayout.Value.HorizontalTextAlignment = TextAlignment.End;

                linkableLayout.Value.SetBinding(Label.TextProperty, new Binding
                {
                    Path = "Order.SubTotal",
                    Converter = new CurrencySignConverter()
                });

                return linkableLayout;
            });

            layout.Children.Add(() =>
            {
                var linkableLayout = new DefinitionListLayout()
                {
                    Label =
                    {
                        Text = Labels.ShippingTotal
                    },
                };
                linkableLayout.Label.HorizontalOptions = LayoutOptions.FillAndExpand;
                linkableLayout.Value.HorizontalTextAlignment = TextAlignment.End;

                linkableLayout.Value.SetBinding(Label.TextProperty, new Binding
                {
                    Path = "Order.ShippingTotal",
                    Converter = new CurrencySignConverter()
                });

                return linkableLayout;
            });

            layout.Children.Add(() =>
            {
                var linkableLayout = new DefinitionListLayout()
                {
                    Label =
                    {
                        Text = Labels.TaxTotal
                    },
                };
                linkableLayout.Label.HorizontalOptions = LayoutOptions.FillAndExpand;
                linkableLayout.Value.HorizontalTextAlignment = TextAlignment.End;

                linkableLayout.Value.SetBinding(Label.TextProperty, new Binding
                {
                    Path = "Order.TaxTotal",
                    Converter = new CurrencySignConverter()
                });

                return linkableLayout;
            });

            // The grand total is the only row with large bold text, and its value is drawn in the
            // primary colour while the caption keeps the default colour.
            layout.Children.Add(() =>
            {
                var linkableLayout = new DefinitionListLayout()
                {
                    Label =
                    {
                        Text = Labels.OrderTotal,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Font = Font.SystemFontOfSize(NamedSize.Large, FontAttributes.Bold),
                        TextColor = Color.Default,
                    },
                };
                
                linkableLayout.Value.Font = Font.SystemFontOfSize(NamedSize.Large, FontAttributes.Bold);
                linkableLayout.Value.TextColor = App.Colors.Primary;
                linkableLayout.Value.HorizontalTextAlignment = TextAlignment.End;

                linkableLayout.Value.SetBinding(Label.TextProperty, new Binding
                {
                    Path = "Order.Total",
                    Converter = new CurrencySignConverter()
                });

                return linkableLayout;
            });

            // The BV and CV rows use medium bold text on both sides and bind the same properties
            // and formats as the highlights block, so these values appear twice on the page.
            layout.Children.Add(() =>
            {
                var linkableLayout = new DefinitionListLayout()
                {
                    Label =
                    {
                        Text = Labels.BV,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Font = Font.SystemFontOfSize(NamedSize.Medium, FontAttributes.Bold),
                        TextColor = Color.Default,
                    },
                };
                linkableLayout.Value.Font = Font.SystemFontOfSize(NamedSize.Medium, FontAttributes.Bold);
                linkableLayout.Value.HorizontalTextAlignment = TextAlignment.End;

                linkableLayout.Value.SetBinding(Label.TextProperty, new Binding
                {
                    Path = "Order.BusinessVolumeTotal",
                    StringFormat = Labels.BVFormat,
                });

                return linkableLayout;
            });

            layout.Children.Add(() =>
            {
                var linkableLayout = new DefinitionListLayout()
                {
                    Label =
                    {
                        Text = Labels.CV,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Font = Font.SystemFontOfSize(NamedSize.Medium, FontAttributes.Bold),
                        TextColor = Color.Default,
                    },
                };
                linkableLayout.Value.Font = Font.SystemFontOfSize(NamedSize.Medium, FontAttributes.Bold);
                linkableLayout.Value.HorizontalTextAlignment = TextAlignment.End;

                linkableLayout.Value.SetBinding(Label.TextProperty, new Binding
                {
                    Path = "Order.CommissionableVolumeTotal",
                    StringFormat = Labels.CVFormat,
                });

                return linkableLayout;
            });

            // Returned to OnInitializingSuccessAsync as the last section, so no separator follows
            // it.
            return layout;
        }
    }
}
