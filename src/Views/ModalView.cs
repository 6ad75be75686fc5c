/*
 * Builds a page with a header row (an item-count label and a checkout button), a scrollable item
 * list under it, a thin gradient over the top of that list, and an overlay panel stacked above
 * everything. OnInitializing awaits OnInitializingSuccessAsync, which creates RootLayout, places
 * each part with RelativeLayout constraints and then assigns Content. ItemList stores its
 * StackLayout in ItemListLayout, and the delete handler built by Item searches that same layout
 * for its row by ClassId, so rows need to be children of ItemListLayout for deletion to find them.
 * Tapping the overlay's close icon fades the overlay out and then hides and disables it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Mobile.Core.Controls;
using Mobile.Core.Converters;
using Mobile.Core.Gestures;
using Mobile.Core.Models;
using Mobile.Core.Services;
using Xamarin.Forms;

namespace Mobile.Core.Views
{
    public class ModalView : AuthenticatedContentPage
    {
        /// <summary>
        /// Set by ItemList, and read each time a row's delete button is tapped.
        /// </summary>
        StackLayout itemListLayout;

        StackLayout ItemListLayout
        {
            get { return this.itemListLayout; }
            set
            {
                // StackLayout defines no == operator, so this compares references, and assigning
                // the same instance again raises no PropertyChanged.
                if (this.itemListLayout == value)
                    return;

                this.itemListLayout = value;
                OnPropertyChanged("ItemListLayout");
            }
        }

        /// <summary>
        /// Holds the whole page tree; the overlay's close handler animates it and sets it visible
        /// and enabled.
        /// </summary>
        RelativeLayout rootLayout;

        RelativeLayout RootLayout
        {
            get { return this.rootLayout; }
            set
            {
                if (this.rootLayout == value)
                    return;

                this.rootLayout = value;
                OnPropertyChanged("RootLayout");
            }
        }

        /// <summary>
        /// Only page chrome is set here; the view tree is built later, in OnInitializing.
        /// </summary>
        public ModalView()
        {
            base.Title = "Modal";
            base.Padding = new Thickness(0);
            base.BackgroundColor = Color.White;
        }

        /// <summary>
        /// Because this is async void, the override returns before the layout is finished, and an
        /// exception escaping it could not be awaited by a caller, so it is caught here.
        /// </summary>
        protected async override void OnInitializing()
        {
            base.OnInitializing();

            // An exception raised while the layout is built is reported through
            // OnInitializingError.
            try
            {
                await OnInitializingSuccessAsync();
            }
            catch
                (Exception error)
            {
                OnInitializingError(error);
            }
        }

        /// <summary>
        /// Children added later to a RelativeLayout are drawn above earlier ones, so the overlay is
        /// added last, after the header, list and gradient.
        /// </summary>
        protected async override Task OnInitializingSuccessAsync()
        {
            RootLayout = new RelativeLayout()
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand
            };

            var header = Header();

            // A null height constraint leaves the header at its own measured height, which the
            // list below then reads.
            RootLayout.Children.Add(
                header,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent(parent => parent.Width),
                null);

            var layout = new StackLayout()
            {
                IsClippedToBounds = true,
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0
            };

            var itemListScroll = new ScrollView()
            {
                IsClippedToBounds = true,
                BackgroundColor = App.Colors.Divider,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = ItemList()
            };

            layout.Children.Add(itemListScroll);

            // The list starts where the header ends and fills the rest; for example, a 640-tall
            // parent with a 72-tall header puts the list at y 72 with height 568.
            RootLayout.Children.Add(layout,
                                    Constraint.RelativeToView(header, (parent, sibling) => { return sibling.X; }),
                                    Constraint.RelativeToView(header, (parent, sibling) => { return sibling.Height; }),
                                    Constraint.RelativeToParent((parent) => { return parent.Width; }),
                                    Constraint.RelativeToView(header, (parent, sibling) => { return parent.Height - sibling.Height; })
                                   );

            var divider_layout = new HorizontalGradient()
            {
                Orientation = HorizontalGradientOrientation.Down
            };

            // Given the list's own position and an 8-unit height, the gradient overlaps the top
            // edge of the list; being added after it, it is drawn on top.
            RootLayout.Children.Add(divider_layout,
                                    Constraint.RelativeToView(layout, (parent, sibling) => { return sibling.X; }),
                                    Constraint.RelativeToView(layout, (parent, sibling) => { return sibling.Y; }),
                                    Constraint.RelativeToView(header, (parent, sibling) => { return sibling.Width; }),
                                    Constraint.Constant(8)
                                   );

            var modal = Modal();

            // The overlay covers the full root from the origin, so it hides the header and list
            // until it is closed.
            RootLayout.Children.Add(modal,
                        Constraint.Constant(0),
                        Constraint.Constant(0),
                        Constraint.RelativeToParent((parent) => { return parent.Width; }),
                        Constraint.RelativeToParent((parent) => { return parent.Height; })
                       );

            // Moves the overlay to the top of the z-order among RootLayout's children.
            RootLayout.RaiseChild(modal);

            Content = RootLayout;
        }

        /// <summary>
        /// Exceptions can reach here from an await continuation, so the alert is posted to the UI
        /// thread; GetBaseException gives the innermost exception's message.
        /// </summary>
        protected override void OnInitializingError<T>(T exception)
        {
            Device.BeginInvokeOnMainThread(() =>
                DisplayAlert("Error", string.Format("We were unable to get your cart: {0}", exception.GetBaseException().Message), "Ok")
            );
        }

        protected Layout<View> Header()
        {
            var layout = new StackLayout()
            {
                BackgroundColor = Color.White,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Padding = 0,
                Spacing = 0
            };

            var container = new StackLayout()
            {
                BackgroundColor = Color.White,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Padding = new Thickness(App.Layouts.Margin),
                Spacing = App.Layouts.Margin / 2
            };

            var totalLegend = App.Controls.PrimaryContentLabel();
            // The text is bound to CartItemsCount on the page's binding context and rebuilt
            // whenever that value changes.
            totalLegend.SetBinding(Label.TextProperty, new Binding()
            {
                Path = "CartItemsCount",
                Converter = new ValueConverter<string>((value) =>
                {
                    string legend = "Cart subtotal ";
                    // The unboxing cast needs a boxed int; any other value, including null, throws
                    // here.
                    int count = (int)value;

                    string item = count == 1 ? "item" : "items";

                    // N0 groups digits in the current culture, so a count of 1 gives "Cart
                    // subtotal (1 item):" and 1234 gives "Cart subtotal (1,234 items):" under a
                    // comma-grouping culture.
                    return legend + string.Format("({0:N0} {1}):", count, item);
                })
            });

            container.Children.Add(totalLegend);

            var checkOutButton = App.Controls.PrimaryButton("Proceed to checkout".ToUpperInvariant());
            checkOutButton.HorizontalOptions = LayoutOptions.FillAndExpand;
            container.Children.Add(checkOutButton);

            layout.Children.Add(container);
            return layout;
        }

        protected Layout<View> ItemList()
        {
            // Assigning through the property raises PropertyChanged for ItemListLayout.
            ItemListLayout = new StackLayout()
            {
                IsClippedToBounds = true,
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Padding = new Thickness(App.Layouts.Margin),
                Spacing = App.Layouts.Margin / 2
            };

            return ItemListLayout;
        }

        protected Layout<View> Item(ViewModels.CartItemViewModel item)
        {
            // ClassId carries the item's ID so the delete handler can find this row among
            // ItemListLayout's children.
            var layout = new StackLayout()
            {
                ClassId = item.ID.ToString(),
                BackgroundColor = Color.White,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Padding = 0,
                Spacing = 0
            };

            var container = new StackLayout()
            {
                BackgroundColor = Color.White,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Padding = new Thickness(0),
                Spacing = App.Layouts.Margin / 2
            };

            var image = new Image()
            {
                Source = !String.IsNullOrEmpty(item.ImageUrl) ? ImageSource.FromUri(new Uri(item.ImageUrl)) : ImageSource.FromFile("icon_missingimage.png"),
            };

            var title = App.Controls.SecondaryContentLabel(item.ItemDescription);
            title.FontAttributes = FontAttributes.Bold;
            title.TextColor = App.Colors.Text;

            // The price is formatted as currency in the market's culture; for example, 12.5 under
            // "en-US" with BusinessVolume 30 gives "$12.50 (30 BV)". The CultureInfo constructor
            // throws for an unknown culture name.
            var pricing = App.Controls.SecondaryContentLabel(String.Format("{0} ({1:N0} BV)", item.Price.ToString("c", new System.Globalization.CultureInfo(App.Identity.Market.CultureCode)), item.BusinessVolume));

            var commands = new StackLayout()
            {
                HeightRequest = 36,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Padding = new Thickness(0),
                Spacing = App.Layouts.Margin / 4
            };

            var quantityPicker = new Button()
            {
                Text = "1".ToUpperInvariant()
            };

            commands.Children.Add(quantityPicker);

            var deleteButton = new Button()
            {
                Text = "Delete".ToUpperInvariant(),
                FontSize = App.Fonts.Button.FontSize
            };

            deleteButton.Clicked += async (sender, e) =>
            {
                // If no child has a matching ClassId, for example after the row has already been
                // removed, this yields null and the tap does nothing.
                var row = ItemListLayout.Children.FirstOrDefault(view => view.ClassId == item.ID.ToString());

                if (row != null)
                {
                    // The scale is not awaited, so it runs alongside the fade; both last 500 ms,
                    // and the row is removed only after the fade completes.
                    row.ScaleTo(0.5, 500, Easing.CubicOut);
                    await row.FadeTo(0,500, Easing.CubicOut);
                    ItemListLayout.Children.Remove(row);
                    // Forces the stack to lay out again, so the remaining rows close the gap left
                    // by the removed one.
                    ItemListLayout.ForceLayout();
                }
            };

            commands.Children.Add(deleteButton);

            // The row's picture goes in as the icon; the title, price, spacer and command buttons
            // form its content.
            var item_container = new ListItemLayout()
            {
                PrimaryIcon = image,
                PrimaryContent = new List<View>()
                {
                    title,
                    pricing,
                    App.Controls.HorizontalSpacer(App.Layouts.Margin / 2),
                    commands
                }
            };

            container.Children.Add(item_container);

            layout.Children.Add(container);

            return layout;
        }

        /// <summary>
        /// Builds the overlay: a dimming mask over the full area, a white panel inset by Margin,
        /// then a title row, a divider line and a scrolling text area placed relative to that
        /// panel.
        /// </summary>
        protected Layout<View> Modal()
        {
            var layout = new RelativeLayout()
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand
            };

            // Half-opaque black lets the page underneath show through, dimmed.
            var mask = new BoxView()
            {
                Color = Color.Black,
                Opacity = 0.5
            };

            layout.Children.Add(mask,
                        Constraint.Constant(0),
                        Constraint.Constant(0),
                        Constraint.RelativeToParent((parent) => { return parent.Width; }),
                        Constraint.RelativeToParent((parent) => { return parent.Height; })
                       );

            // With InputTransparent false, the panel receives touches itself rather than passing
            // them to the views beneath it.
            var contentArea = new BoxView()
            {
                Color = Color.White,
                InputTransparent = false
            };

            // The panel is inset by Margin on every side; for example, a 360-wide overlay with
            // Margin 16 gives x 16 and width 328.
            layout.Children.Add(contentArea,
                        Constraint.Constant(App.Layouts.Margin),
                        Constraint.Constant(App.Layouts.Margin),
                        Constraint.RelativeToParent((parent) => { return parent.Width - (App.Layouts.Margin * 2); }),
                        Constraint.RelativeToParent((parent) => { return parent.Height - (App.Layouts.Margin * 2); })
                       );

            var title = new Label()
            {
                Text = "Modal Header",
                FontSize = App.Fonts.Body,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
            };

            // The close icon is a square whose side equals the body font size.
            var button = new Image()
            {
                Source = "cross.png",
                WidthRequest = App.Fonts.Body,
                HeightRequest = App.Fonts.Body,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start
            };

            button.GestureRecognizers.Add(GestureRecognizerFactory.AnimatedTapAsync(async (view) =>
            {
                // Neither the overlay fade nor the panel shrink is awaited; both run for 350 ms
                // while the awaited RootLayout fade paces the steps after it.
                layout.FadeTo(0, 350, Easing.CubicOut);
                contentArea.ScaleTo(0.95, 350, Easing.CubicOut);

                await RootLayout.FadeTo(1, 350, Easing.CubicOut);

                // Zero duration puts the panel back to full scale at once, while it is no longer
                // visible.
                contentArea.ScaleTo(1, 0);
                // Hiding and disabling the overlay stops its mask and panel from taking taps meant
                // for the page below.
                layout.IsVisible = false;
                layout.IsEnabled = false;

                RootLayout.IsVisible = true;
                RootLayout.IsEnabled = true;
            }, true));

            var modalHolder = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Padding = App.Layouts.Margin,
                Spacing = App.Layouts.Margin
            };

            modalHolder.Children.Add(title);
            modalHolder.Children.Add(button);

            // The title row lines up with the panel's top-left corner and width, with a fixed
            // height of 72.
            layout.Children.Add(modalHolder,
                        Constraint.RelativeToView(contentArea, (parent, sibling) => { return sibling.X; }),
                        Constraint.RelativeToView(contentArea, (parent, sibling) => { return sibling.Y; }),
                        Constraint.RelativeToView(contentArea, (parent, sibling) => { return sibling.Width; }),
                        Constraint.Constant(72)
                       );

            var divider = App.Controls.Separator();

            // A 1-unit line placed just under the title row.
            layout.Children.Add(divider,
                        Constraint.RelativeToView(modalHolder, (parent, sibling) => { return sibling.X; }),
                        Constraint.RelativeToView(modalHolder, (parent, sibling) => { return sibling.Y + sibling.Height; }),
                        Constraint.RelativeToView(contentArea, (parent, sibling) => { return sibling.Width; }),
                        Constraint.Constant(1)
                       );

            var scroll = new ScrollView();

            // The text area starts below the 72-high title row (itself Margin from the top) and ends
            // Margin above the bottom. For example, a 640-tall overlay with Margin 16 gives
            // 640 - 16 - 72 - 16 = 536.
            layout.Children.Add(scroll,
                        Constraint.RelativeToView(modalHolder, (parent, sibling) => { return sibling.X; }),
                        Constraint.RelativeToView(modalHolder, (parent, sibling) => { return sibling.Y + sibling.Height; }),
                        Constraint.RelativeToView(modalHolder, (parent, sibling) => { return sibling.Width; }),
                        Constraint.RelativeToView(modalHolder, (parent, sibling) => { return (parent.Height - sibling.Y - sibling.Height) - App.Layouts.Margin; })
                       );

            // The scroll area shows ten paragraphs of filler text from Greeking.
            var pitch = App.Controls.PrimaryContentLabel(Greeking.Paragraphs(10), 1, true);
            scroll.Content = pitch;

            return layout;
        }
    }
}
