using System;
using System.Collections.Generic;
using Mobile.Core.Resources;
using Xamarin.Forms;

namespace Mobile.Core.Controls
{
    /// <summary>
    /// Builds the app's standard controls with the fonts and colours of App.Fonts and App.Colors,
    /// so every page styles text, rules, buttons and form fields alike.
    /// Label texts: lines is the most lines shown (0 for no limit) and allowMultilines lets the
    /// text wrap; without it a label is one line, cut with an ellipsis.
    /// </summary>
    public class ControlFactory
    {
        #region Labels

        /// <summary>
        /// Body text in the main text colour: the first line of a list row.
        /// </summary>
        public Label PrimaryContentLabel(string text = null, int lines = 0, bool allowMultilines = false, bool isBold = false)
        {
            var label = ContentLabel(text, App.Fonts.Body, App.Colors.Text, lines, allowMultilines);
            if (isBold)
                label.FontAttributes |= FontAttributes.Bold;

            return label;
        }

        /// <summary>
        /// Small muted text: descriptions, dates and amounts under or beside the primary text.
        /// </summary>
        public Label SecondaryContentLabel(string text = null, int lines = 0, bool allowMultilines = false, TextAlignment textAlignment = TextAlignment.Start)
        {
            var label = ContentLabel(text, App.Fonts.Small, App.Colors.Muted, lines, allowMultilines);
            label.HorizontalTextAlignment = textAlignment;
            return label;
        }

        /// <summary>
        /// The smallest, faintest text: hints such as "Tap to add" and captions.
        /// </summary>
        public Label TertiaryContentLabel(string text = null, int lines = 0, bool allowMultilines = false)
        {
            var label = ContentLabel(text, App.Fonts.Small, App.Colors.Muted, lines, allowMultilines);
            label.FontSize = App.Fonts.Small - 2;
            label.Opacity = 0.8;
            return label;
        }

        /// <summary>
        /// Body text that wraps over as many lines as it needs, or at most lines when given.
        /// </summary>
        public Label MultilineLabel(string text = null, int lines = 0)
        {
            return ContentLabel(text, App.Fonts.Body, App.Colors.Text, lines, true);
        }

        /// <summary>
        /// A section title in the primary colour.
        /// </summary>
        public Label SubheaderLabel(string text)
        {
            return ContentLabel(text, App.Fonts.Heading6, App.Colors.Primary, 0, false);
        }

        /// <summary>
        /// A section title with the page margin around it, to head a block of rows.
        /// </summary>
        public View Subheader(string text)
        {
            return new ContentView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(App.Layouts.Margin, App.Layouts.Margin, App.Layouts.Margin, App.Layouts.Margin / 2),
                Content = SubheaderLabel(text)
            };
        }

        /// <summary>
        /// Wraps a label shown over a picture. The shadow itself needs a platform renderer; the
        /// wrapper keeps the label's text and takes the taps.
        /// </summary>
        public View DropShadowLabel(Label label)
        {
            if (label == null) throw new ArgumentNullException(nameof(label));

            return new ContentView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = 0,
                Content = label
            };
        }

        #endregion

        #region Rules and space

        /// <summary>
        /// A divider line with optional space above and below it.
        /// </summary>
        public Separator Separator(double spacingBefore = 0, double spacingAfter = 0)
        {
            return new Separator
            {
                SpacingBefore = spacingBefore,
                SpacingAfter = spacingAfter,
                Color = App.Colors.Divider
            };
        }

        /// <summary>
        /// The divider between list rows, indented from the left by indent (the page margin when
        /// not given).
        /// </summary>
        public Separator ListItemSeparator(double? indent = null)
        {
            var separator = Separator();
            separator.Padding = new Thickness(indent ?? App.Layouts.Margin, 0, 0, 0);
            return separator;
        }

        /// <summary>
        /// An empty full-width band, height high (half the page margin when not given), to space
        /// out the views of a column.
        /// </summary>
        public View HorizontalSpacer(double? height = null)
        {
            return new BoxView
            {
                Color = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = height ?? App.Layouts.Margin / 2,
                InputTransparent = true
            };
        }

        /// <summary>
        /// An empty square of the given size: space between stacked views, or beside views in a row.
        /// </summary>
        public View VerticalSpacer(double size)
        {
            return new BoxView
            {
                Color = Color.Transparent,
                WidthRequest = size,
                HeightRequest = size,
                InputTransparent = true
            };
        }

        /// <summary>
        /// A full-bleed picture behind a page's top (a product photo); the caller sets its Source.
        /// </summary>
        public Image BackgroundImage()
        {
            return new Image
            {
                Aspect = Aspect.AspectFill,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                InputTransparent = true
            };
        }

        #endregion

        #region Buttons

        /// <summary>
        /// The main action of a page: white bold text on the primary colour.
        /// </summary>
        public Button PrimaryButton(string text = null)
        {
            return new Button
            {
                Text = text,
                TextColor = Color.White,
                BackgroundColor = App.Colors.Primary,
                FontSize = App.Fonts.Button,
                FontAttributes = App.Fonts.Button,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
        }

        /// <summary>
        /// A small secondary action, e.g. Delete or the quantity of a cart line.
        /// </summary>
        public Button TinySecondaryButton(string text = null)
        {
            return new Button
            {
                Text = text,
                TextColor = App.Colors.Secondary,
                BackgroundColor = Color.Transparent,
                BorderColor = App.Colors.Secondary,
                BorderWidth = 1,
                FontSize = App.Fonts.Small - 2,
                FontAttributes = FontAttributes.Bold,
                HeightRequest = 32,
                Padding = new Thickness(App.Layouts.Margin / 2, 0),
                HorizontalOptions = LayoutOptions.Start
            };
        }

        /// <summary>
        /// The destructive button iOS forms show at their foot (other platforms use a menu item).
        /// </summary>
        public Button IosDeleteButton(string text)
        {
            return new Button
            {
                Text = text,
                TextColor = Color.White,
                BackgroundColor = App.Colors.Danger,
                FontSize = App.Fonts.Button,
                FontAttributes = App.Fonts.Button,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
        }

        #endregion

        #region Form fields

        /// <summary>
        /// A text field named by placeholder, which floats above the text once typed.
        /// </summary>
        public FloatLabelEntry Entry(string placeholder = null)
        {
            return new FloatLabelEntry
            {
                Placeholder = placeholder,
                Keyboard = Keyboard.Text
            };
        }

        public FloatLabelEntry EmailEntry(string placeholder = null)
        {
            return new FloatLabelEntry
            {
                Placeholder = placeholder ?? Labels.Email,
                Keyboard = Keyboard.Email
            };
        }

        /// <summary>
        /// A field on the telephone keypad: phone numbers, and other digit-only codes.
        /// </summary>
        public FloatLabelEntry PhoneEntry(string placeholder = null)
        {
            return new FloatLabelEntry
            {
                Placeholder = placeholder ?? Labels.PhoneNumber,
                Keyboard = Keyboard.Telephone
            };
        }

        /// <summary>
        /// The twelve months, each with its number (1 to 12) as value and its name as text.
        /// </summary>
        public FloatLabelPicker MonthsPicker(string placeholder = null)
        {
            return new FloatLabelPicker
            {
                Placeholder = placeholder ?? Labels.ExpirationMonth,
                ItemsSource = new List<ListPickerItem>
                {
                    new ListPickerItem(1, Labels.January),
                    new ListPickerItem(2, Labels.February),
                    new ListPickerItem(3, Labels.March),
                    new ListPickerItem(4, Labels.April),
                    new ListPickerItem(5, Labels.May),
                    new ListPickerItem(6, Labels.June),
                    new ListPickerItem(7, Labels.July),
                    new ListPickerItem(8, Labels.August),
                    new ListPickerItem(9, Labels.September),
                    new ListPickerItem(10, Labels.October),
                    new ListPickerItem(11, Labels.November),
                    new ListPickerItem(12, Labels.December)
                }
            };
        }

        /// <summary>
        /// Years from startYear (this year when not given) up to yearsAfterCurrent years after
        /// this one, each with the year number as value, e.g. in 2025 with 20 the list runs 2025 to
        /// 2045.
        /// </summary>
        public FloatLabelPicker YearsPicker(string placeholder = null, int startYear = 0, int yearsAfterCurrent = 15)
        {
            var currentYear = DateTime.Now.Year;
            var firstYear = startYear > 0 ? startYear : currentYear;
            var lastYear = Math.Max(firstYear, currentYear + yearsAfterCurrent);

            var years = new List<ListPickerItem>();
            for (var year = firstYear; year <= lastYear; year++)
                years.Add(new ListPickerItem(year, year.ToString()));

            return new FloatLabelPicker
            {
                Placeholder = placeholder ?? Labels.ExpirationYear,
                ItemsSource = years
            };
        }

        /// <summary>
        /// Quantities 1 to maximum for a cart line, each with the number as value.
        /// </summary>
        public ListPicker ItemQuantityPicker(int maximum = 99)
        {
            var quantities = new List<ListPickerItem>();
            for (var quantity = 1; quantity <= maximum; quantity++)
                quantities.Add(new ListPickerItem(quantity, quantity.ToString()));

            return new ListPicker
            {
                ItemsSource = quantities
            };
        }

        #endregion

        private static Label ContentLabel(string text, Styles.Fonts.FontConfiguration font, Styles.Colors.ColorConfiguration color, int lines, bool allowMultilines)
        {
            var label = new Label
            {
                Text = text,
                FontFamily = font.FontFamily,
                FontSize = font.FontSize,
                FontAttributes = font.FontAttributes,
                TextColor = color,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            if (allowMultilines || lines > 1)
            {
                label.LineBreakMode = LineBreakMode.WordWrap;
                label.MaxLines = lines > 0 ? lines : -1;
            }
            else
            {
                label.LineBreakMode = LineBreakMode.TailTruncation;
                label.MaxLines = 1;
            }

            return label;
        }
    }
}
