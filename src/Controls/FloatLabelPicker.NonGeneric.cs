/*
 * The inner ListPicker does the picking, and this Frame only republishes its state. Each bindable
 * property here is bound from the picker with this control as source, so a page binds to
 * FloatLabelPicker and never to the picker. Items, title and enablement flow one way into the
 * picker. The three selection properties flow both ways, so a pick updates SelectedIndex,
 * SelectedItem and SelectedValue here. Placeholder feeds both the caption and the picker's title.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Mobile.Core.Controls
{
    /// <summary>
    /// A ListPicker over ListPickerItem values with an upper-case caption above it; the untyped
    /// companion of FloatLabelPicker&lt;T&gt;. The picker always holds a selection once it has
    /// items (ListPicker picks the first), so the caption is always shown.
    /// </summary>
    public class FloatLabelPicker : Frame
    {
        private readonly Label _label;
        private readonly ListPicker _picker;

        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(FloatLabelPicker), null);
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable<ListPickerItem>), typeof(FloatLabelPicker), null);
        /// <summary>
        /// -1 means nothing is picked. The three selection properties default to two-way, so a
        /// binding set on this control also receives the user's choice.
        /// </summary>
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(FloatLabelPicker), -1, BindingMode.TwoWay);
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(ListPickerItem), typeof(FloatLabelPicker), null, BindingMode.TwoWay);
        public static readonly BindableProperty SelectedValueProperty = BindableProperty.Create(nameof(SelectedValue), typeof(object), typeof(FloatLabelPicker), null, BindingMode.TwoWay);

        public FloatLabelPicker()
        {
            // A Frame pads its content and can draw a shadow by default; zero padding, no shadow
            // and a clear background leave it a plain container.
            Padding = 0;
            BackgroundColor = Color.Transparent;
            HasShadow = false;

            _picker = new ListPicker
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent
            };
            _picker.SetBinding(ListPicker.ItemsSourceProperty, new Binding(nameof(ItemsSource), source: this));
            _picker.SetBinding(Picker.SelectedIndexProperty, new Binding(nameof(SelectedIndex), BindingMode.TwoWay, source: this));
            _picker.SetBinding(ListPicker.SelectedItemProperty, new Binding(nameof(SelectedItem), BindingMode.TwoWay, source: this));
            _picker.SetBinding(ListPicker.SelectedValueProperty, new Binding(nameof(SelectedValue), BindingMode.TwoWay, source: this));
            _picker.SetBinding(Picker.TitleProperty, new Binding(nameof(Placeholder), source: this));
            // Mirroring IsEnabled means that disabling this control disables the picker too.
            _picker.SetBinding(IsEnabledProperty, new Binding(nameof(IsEnabled), source: this));

            _label = new Label
            {
                FontSize = 10,
                TextColor = App.Colors.Muted
            };
            // Upper-cases the placeholder for the caption, e.g. "Card year" becomes "CARD YEAR"; a
            // null placeholder gives an empty caption.
            _label.SetBinding(Label.TextProperty, new Binding(nameof(Placeholder), source: this, converter: new Converters.ValueConverter<string>(value => value != null ? value.ToString().ToUpperInvariant() : string.Empty)));

            // Caption on top and picker below, with no spacing so the caption sits right on the
            // field.
            Content = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                Padding = 0,
                Children = { _label, _picker }
            };
        }

        public string Placeholder
        {
            get { return (string)GetValue(PlaceholderProperty); }
            set { SetValue(PlaceholderProperty, value); }
        }

        public IEnumerable<ListPickerItem> ItemsSource
        {
            get { return (IEnumerable<ListPickerItem>)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        public ListPickerItem SelectedItem
        {
            get { return (ListPickerItem)GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public object SelectedValue
        {
            get { return GetValue(SelectedValueProperty); }
            set { SetValue(SelectedValueProperty, value); }
        }

        /// <summary>
        /// Opens the picker's list.
        /// </summary>
        public new bool Focus()
        {
            // Declared with new, so a call through a View or VisualElement reference runs the base
            // Focus instead of opening this picker.
            return _picker.Focus();
        }
    }
}
