namespace Mobile.Core.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using Xamarin.Forms;

    /// <summary>
    /// The list picker.
    /// </summary>
    public class ListPicker : Picker
    {
        /// <summary>
        /// The item sources property
        /// </summary>
        public static BindableProperty ItemsSourceProperty = BindableProperty.Create<ListPicker, IEnumerable<ListPickerItem>>(o => o.ItemsSource, null, propertyChanged: OnItemsSourceChanged);

        /// <summary>
        /// The selected item property
        /// </summary>
        public static BindableProperty SelectedItemProperty = BindableProperty.Create<ListPicker, ListPickerItem>(o => o.SelectedItem, null, defaultBindingMode: BindingMode.TwoWay, propertyChanged: OnSelectedItemChanged);

        /// <summary>
        /// The selected value property
        /// </summary>
        public static BindableProperty SelectedValueProperty = BindableProperty.Create<ListPicker, object>(o => o.SelectedValue, null, defaultBindingMode: BindingMode.TwoWay, propertyChanged: OnSelectedValueChanged);

        /// <summary>
        /// Initializes a new instance of the <see cref="ListPicker"/> class.
        /// </summary>
        public ListPicker()
        {
            // Index changes flow into SelectedItem and SelectedValue, and their change handlers
            // set SelectedIndex back. The equal-value guards in the setters end that cycle.
            this.SelectedIndexChanged += this.OnSelectedIndexChanged;
        }

        /// <summary>
        /// Gets or sets the <see cref="IEnumerable"/> item source
        /// </summary>
        public IEnumerable<ListPickerItem> ItemsSource
        {
            get
            {
                return (IEnumerable<ListPickerItem>)this.GetValue(ItemsSourceProperty);
            }

            set
            {
                if (this.ItemsSource == value)
                {
                    return;
                }

                this.SetValue(ItemsSourceProperty, value);
                this.OnPropertyChanged("ItemsSource");
            }
        }

        /// <summary>
        /// Gets or sets the selected list item
        /// </summary>
        public ListPickerItem SelectedItem
        {
            get
            {
                return (ListPickerItem)this.GetValue(SelectedItemProperty);
            }

            set
            {
                // ListPickerItem does not override Equals, so this compares references.
                if (this.SelectedItem == value)
                {
                    return;
                }

                this.SetValue(SelectedItemProperty, value);
                this.OnPropertyChanged("SelectedItem");
            }
        }

        /// <summary>
        /// Gets or sets the selected value
        /// </summary>
        public object SelectedValue
        {
            get
            {
                return this.GetValue(SelectedValueProperty);
            }

            set
            {
                // object.Equals compares boxed values by value. Example: a boxed 5 equals another
                // boxed 5, so no change is raised.
                if (object.Equals(this.SelectedValue, value))
                {
                    return;
                }

                this.SetValue(SelectedValueProperty, value);
                this.OnPropertyChanged("SelectedValue");
            }
        }

        /// <summary>
        /// Called when the selected index changes
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="eventArgs">
        /// The event args.
        /// </param>
        private void OnSelectedIndexChanged(object sender, EventArgs eventArgs)
        {
            // Any exception ends the update silently. SelectedItem may already be set when
            // SelectedValue is not.
            try
            {
                // An out-of-range index, such as -1 when nothing is chosen, is forced to the first
                // entry. This picker never leaves itself without a selection.
                if (this.SelectedIndex < 0 || this.SelectedIndex > this.Items.Count - 1)
                {
                    this.SelectedIndex = 0;
                }

                // ElementAtOrDefault returns null past the end of the source, so item and value
                // stay as they were. A null ItemsSource throws here and is swallowed.
                if (this.ItemsSource.ElementAtOrDefault(this.SelectedIndex) != null)
                {
                    this.SelectedItem = this.ItemsSource.ElementAt(this.SelectedIndex);
                    // The value is taken from the chosen item so the two properties agree.
                    this.SelectedValue = this.SelectedItem.Value;
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Called when the item source has changed
        /// </summary>
        public static void OnItemsSourceChanged(BindableObject bindable, IEnumerable<ListPickerItem> oldvalue, IEnumerable<ListPickerItem> newvalue)
        {
            try
            {
                var picker = bindable as ListPicker;
                if (picker != null)
                {
                    // Items are rebuilt in source order, one Description each, so Items[i] matches
                    // element i of ItemsSource.
                    picker.Items.Clear();

                    if (newvalue != null)
                    {
                        foreach (var item in newvalue)
                        {
                            picker.Items.Add(item.Description);
                        }

                        // This keeps the current SelectedValue across a source change. A null Value
                        // matches only a null SelectedValue.
                        var match = newvalue.FirstOrDefault(c => object.Equals(c.Value, picker.SelectedValue));
                        var selectedIndex = 0;
                        if (match != null)
                        {
                            // The index is the matched item's own position, so duplicate
                            // descriptions still select the matched item.
                            selectedIndex = newvalue.IndexOf(match);
                        }

                        // With no match, the first entry is selected. Any index change then fills
                        // SelectedItem and SelectedValue through the index handler.
                        picker.SelectedIndex = selectedIndex;
                    }
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Called when the selected item has changed
        /// </summary>
        public static void OnSelectedItemChanged(BindableObject bindable, ListPickerItem oldvalue, ListPickerItem newvalue)
        {
            try
            {
                var picker = bindable as ListPicker;
                if (newvalue != null && picker != null && picker.ItemsSource != null)
                {
                    // This uses reference equality, so a copy with the same contents that is not
                    // in the source is ignored.
                    var data = picker.ItemsSource.FirstOrDefault(c => c.Equals(newvalue));

                    if (data != null)
                    {
                        picker.SelectedIndex = picker.ItemsSource.IndexOf(data);
                    }
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Called when the selected value has changed
        /// </summary>
        public static void OnSelectedValueChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            try
            {
                var picker = bindable as ListPicker;
                if (newvalue != null && picker != null && picker.ItemsSource != null)
                {
                    // The first item whose Value equals the new value wins. A value not in the
                    // source leaves the index unchanged.
                    var data = picker.ItemsSource.FirstOrDefault(c => object.Equals(c.Value, newvalue));
                    if (data != null)
                    {
                        picker.SelectedIndex = picker.ItemsSource.IndexOf(data);
                    }
                }
            }
            catch
            {
                // ignored
            }
        }
    }
}
