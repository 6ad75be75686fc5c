using System;
using Xamarin.Forms;

namespace Mobile.Core.Controls
{
    /// <summary>
    /// A text entry whose placeholder floats up as a small caption once text is typed, so the
    /// field keeps its name while filled. It is a caption Label over an Entry; Text, Placeholder,
    /// Keyboard and IsPassword are passed on to the entry, Text two-way.
    /// </summary>
    public class FloatLabelEntry : ContentView
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(FloatLabelEntry), null, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((FloatLabelEntry)b).UpdateCaption());
        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(FloatLabelEntry), null, propertyChanged: (b, o, n) => ((FloatLabelEntry)b).UpdateCaption());
        public static readonly BindableProperty KeyboardProperty = BindableProperty.Create(nameof(Keyboard), typeof(Keyboard), typeof(FloatLabelEntry), Keyboard.Default);
        public static readonly BindableProperty IsPasswordProperty = BindableProperty.Create(nameof(IsPassword), typeof(bool), typeof(FloatLabelEntry), false);

        private readonly Label _caption;
        private readonly Entry _entry;

        /// <summary>
        /// Raised when the user finishes the entry with the return key.
        /// </summary>
        public event EventHandler Completed;

        public FloatLabelEntry()
        {
            HorizontalOptions = LayoutOptions.FillAndExpand;

            _caption = new Label
            {
                FontSize = 10,
                TextColor = App.Colors.Muted,
                IsVisible = false
            };

            _entry = new Entry
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = App.Fonts.Body,
                TextColor = App.Colors.Text,
                PlaceholderColor = App.Colors.Muted
            };
            _entry.SetBinding(Entry.TextProperty, new Binding(nameof(Text), BindingMode.TwoWay, source: this));
            _entry.SetBinding(Entry.PlaceholderProperty, new Binding(nameof(Placeholder), source: this));
            _entry.SetBinding(InputView.KeyboardProperty, new Binding(nameof(Keyboard), source: this));
            _entry.SetBinding(Entry.IsPasswordProperty, new Binding(nameof(IsPassword), source: this));
            _entry.SetBinding(IsEnabledProperty, new Binding(nameof(IsEnabled), source: this));
            _entry.Completed += (sender, e) => Completed?.Invoke(this, e);

            Content = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                Padding = 0,
                Children = { _caption, _entry }
            };
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public string Placeholder
        {
            get { return (string)GetValue(PlaceholderProperty); }
            set { SetValue(PlaceholderProperty, value); }
        }

        public Keyboard Keyboard
        {
            get { return (Keyboard)GetValue(KeyboardProperty); }
            set { SetValue(KeyboardProperty, value); }
        }

        public bool IsPassword
        {
            get { return (bool)GetValue(IsPasswordProperty); }
            set { SetValue(IsPasswordProperty, value); }
        }

        /// <summary>
        /// Puts the cursor in the entry.
        /// </summary>
        public new bool Focus()
        {
            return _entry.Focus();
        }

        void UpdateCaption()
        {
            if (_caption == null)
                return;

            // The caption shows only while there is text; an empty entry shows its own placeholder.
            _caption.Text = Placeholder?.ToUpperInvariant();
            _caption.IsVisible = !string.IsNullOrEmpty(Text) && !string.IsNullOrEmpty(Placeholder);
        }
    }
}
