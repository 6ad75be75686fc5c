/*
 * Shows a `ListPicker<T>` inside a borderless Frame, with a small upper-case caption above it that
 * moves depending on whether an item is selected. The constructor binds the inner picker's items,
 * index, item, value, title and enabled state to this control's own bindable properties, so
 * selections made in either place reach the other. Selection changes and each size allocation call
 * the same handler. When `SelectedIndex` is not -1, it fades the caption in and slides it up;
 * otherwise it fades it out and slides it down onto the picker.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using Mobile.Core.Controls;
using Xamarin.Forms;

namespace Mobile.Core.Controls
{
    public class FloatLabelPicker<T> : Frame
    {
        private readonly Label _label;
        private readonly ListPicker<T> _picker;

        public static BindableProperty PlaceholderProperty = BindableProperty.Create<FloatLabelPicker<T>, string>(o => o.Placeholder, null, BindingMode.OneWay);
        public static BindableProperty ItemsSourceProperty = BindableProperty.Create<FloatLabelPicker<T>, IEnumerable>(o => o.ItemsSource, null, BindingMode.OneWay);
        /// <summary>
        /// The default of -1 means no selection, so the caption is faded out at the first layout.
        /// </summary>
        public static BindableProperty SelectedIndexProperty = BindableProperty.Create<FloatLabelPicker<T>, int>(o => o.SelectedIndex, -1, BindingMode.TwoWay);
        public static BindableProperty SelectedItemProperty = BindableProperty.Create<FloatLabelPicker<T>, object>(o => o.SelectedItem, null, BindingMode.TwoWay);
        public static BindableProperty SelectedValueProperty = BindableProperty.Create<FloatLabelPicker<T>, T>(o => o.SelectedValue, default(T), BindingMode.TwoWay);

        public FloatLabelPicker()
        {
            // since this control is a Frame (to give the border), make it transparent
            Padding = 0;
            BackgroundColor = Color.Transparent;
            HasShadow = false;

            // create the picker
            _picker = new ListPicker<T>
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent, // make it transparent, otherwise we get the native picker border
                BindingContext = this
            }
                .Bind(ListPicker<T>.ItemsSourceProperty, nameof(ItemsSource))
                .Bind(Picker.SelectedIndexProperty, nameof(SelectedIndex))
                .Bind(ListPicker<T>.SelectedItemProperty, nameof(SelectedItem))
                .Bind(ListPicker<T>.SelectedValueProperty, nameof(SelectedValue))
                .Bind(Picker.TitleProperty, nameof(Placeholder))
                .Bind(IsEnabledProperty, nameof(IsEnabled));

            // whenever the item is selected, update the label position
            _picker.SelectedIndexChanged += OnFloatLabelSelectedIndexChanged;

            // create a label for the control
            _label = new Label
            {
                FontSize = 10,
                TextColor = App.Colors.Muted,
                BindingContext = this
            }
                .Bind(Label.TextProperty, nameof(Placeholder), convert: value => value != null ? value.ToString().ToUpper() : "");

            // Translations are offsets from the label's own spot at the top of this zero-spacing
            // stack, so moving the label by the picker's Y places the caption over the picker.
            Content = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                Padding = 0,
                Children =
                {
                    _label,
                    _picker
                }
            };
        }

        public string Placeholder
        {
            get { return (string)GetValue(PlaceholderProperty); }
            set
            {
                // Each setter compares with the current value first, so setting an equal value
                // stores nothing and raises no notification.
                if (string.Equals(Placeholder, value, StringComparison.Ordinal)) return;
                SetValue(PlaceholderProperty, value);
                OnPropertyChanged();
            }
        }

        public IList<ListItem<T>> ItemsSource
        {
            // The property is declared as `IEnumerable`, but this getter needs the stored value to
            // be null or an `IList<ListItem<T>>`; any other value makes the cast throw.
            get { return (IList<ListItem<T>>)GetValue(ItemsSourceProperty); }
            set
            {
                // This compares references, so assigning a different list with the same contents
                // still counts as a change.
                if (ItemsSource == value) return;
                SetValue(ItemsSourceProperty, value);
                OnPropertyChanged();
            }
        }

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set
            {
                if (SelectedIndex == value) return;
                SetValue(SelectedIndexProperty, value);
                OnPropertyChanged();
            }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set
            {
                if (Equals(SelectedItem, value)) return;
                SetValue(SelectedItemProperty, value);
                OnPropertyChanged();
            }
        }

        public T SelectedValue
        {
            get { return (T)GetValue(SelectedValueProperty); }
            set
            {
                if (Equals(SelectedValue, value)) return;
                SetValue(SelectedValueProperty, value);
                OnPropertyChanged();
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            // position the label appropriately without animation
            base.OnSizeAllocated(width, height);
            // The picker's X and Y are only known after layout, so the caption is positioned again
            // on every size change, with a null sender and empty args.
            OnFloatLabelSelectedIndexChanged(null, new EventArgs());
        }

        /// <summary>
        /// Because this is async void, callers do not wait for it, and overlapping calls can run
        /// their animations at the same time.
        /// </summary>
        protected virtual async void OnFloatLabelSelectedIndexChanged(object sender, EventArgs e)
        {
            // Setting Padding in the constructor lays the frame out before the caption exists.
            if (_picker == null || _label == null)
                return;

            // For example, index 0 or higher shows the caption, and -1 hides it.
            if (SelectedIndex != -1)
            {
                // show the label above the picker control
                _label.FadeTo(1, 200, Easing.SinOut);
                // The fade is not awaited, so it runs alongside the 200 ms slide. `OnPlatform`
                // picks a 12-unit rise on iOS and Android and 10 on Windows Phone, so a picker at
                // Y 14 gives a translation of 2 on iOS.
                await _label.TranslateTo(_picker.X, _picker.Y - Device.OnPlatform(12, 12, 10), 200, Easing.SinOut);
            }
            else
            {
                // hide the label below the picker control
                _label.FadeTo(0, 200, Easing.SinIn);
                // The caption returns to the picker's top edge, behind the faded-out text.
                await _label.TranslateTo(_picker.X, _picker.Y, 200, Easing.SinIn);
            }
        }
    }
}
