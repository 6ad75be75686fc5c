namespace Mobile.Core.Controls
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using Xamarin.Forms;

    /// <summary>
    /// Generic list picker.
    /// </summary>
    /// <typeparam name="T">
    /// The input generic type.
    /// </typeparam>
    public class ListPicker<T> : Picker
    {
        /// <summary>
        /// The item sources property
        /// </summary>
        public static BindableProperty ItemsSourceProperty = BindableProperty.Create<ListPicker<T>, IEnumerable>(o => o.ItemsSource, null, propertyChanged: OnItemsSourceChanged);

        /// <summary>
        /// The selected item property
        /// </summary>
        public static BindableProperty SelectedItemProperty = BindableProperty.Create<ListPicker<T>, object>(o => o.SelectedItem, null, defaultBindingMode: BindingMode.TwoWay, propertyChanged: OnSelectedItemChanged);

        /// <summary>
        /// The selected value property
        /// </summary>
        public static BindableProperty SelectedValueProperty = BindableProperty.Create<ListPicker<T>, T>(o => o.SelectedValue, default(T), defaultBindingMode: BindingMode.TwoWay, propertyChanged: OnSelectedValueChanged);

        /// <summary>
        /// Initializes a new instance of the <see cref="ListPicker"/> class.
        /// </summary>
        public ListPicker()
        {
            // This is the same cycle as the non-generic picker. Index, item and value each set the
            // others, and the equal-value guards stop the repeat.
            this.SelectedIndexChanged += this.OnSelectedIndexChanged;
        }

        /// <summary>
        /// Gets or sets the <see cref="IEnumerable{T}"/> item source
        /// </summary>
        public IList<ListItem<T>> ItemsSource
        {
            get
            {
                return (IList<ListItem<T>>)this.GetValue(ItemsSourceProperty);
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
        public object SelectedItem
        {
            get
            {
                return this.GetValue(SelectedItemProperty);
            }

            set
            {
                if (object.Equals(this.SelectedItem, value))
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
        public T SelectedValue
        {
            get
            {
                return (T)this.GetValue(SelectedValueProperty);
            }

            set
            {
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
        private void OnSelectedIndexChanged(object sender, System.EventArgs eventArgs)
        {
            try
            {
                // Unlike the non-generic picker, an out-of-range index clears SelectedItem.
                // SelectedValue is kept, because a null item is ignored by its handler.
                if (this.SelectedIndex < 0 || this.SelectedIndex > this.Items.Count - 1)
                {
                    this.SelectedItem = null;
                }
                else
                {
                    // This relies on ItemsSource being in the same order as Items. A null source
                    // throws and is swallowed.
                    this.SelectedItem = this.ItemsSource[this.SelectedIndex];
                    this.SelectedValue = ((ListItem<T>)this.SelectedItem).Value;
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
        public static void OnItemsSourceChanged(BindableObject bindable, IEnumerable oldvalue, IEnumerable newvalue)
        {
            try
            {
                var picker = bindable as ListPicker<T>;
                picker.Items.Clear();

                if (newvalue != null)
                {
                    // The source is an IList<ListItem<T>>, as ItemsSource declares: a List, an
                    // array or an observable collection.
                    var items = (IList<ListItem<T>>)newvalue;

                    foreach (var item in items)
                    {
                        picker.Items.Add(item.Description);
                    }

                    // With no matching value, no index is set. The non-generic picker falls back
                    // to the first entry instead.
                    var data = items.FirstOrDefault(c => object.Equals(c.Value, picker.SelectedValue));
                    if (data != null)
                    {
                        // IndexOf uses reference equality and finds the same instance matched
                        // above.
                        picker.SelectedIndex = picker.ItemsSource.IndexOf(data);
                        picker.SelectedItem = picker.ItemsSource[picker.SelectedIndex];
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
        public static void OnSelectedItemChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            try
            {
                var picker = bindable as ListPicker<T>;
                if (newvalue != null && picker != null && picker.ItemsSource != null)
                {
                    // An item not in the source gives IndexOf -1, meaning nothing is chosen in the
                    // native list.
                    picker.SelectedIndex = picker.ItemsSource.IndexOf((ListItem<T>)newvalue);
                    picker.SelectedValue = ((ListItem<T>)newvalue).Value;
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
        public static void OnSelectedValueChanged(BindableObject bindable, T oldvalue, T newvalue)
        {
            try
            {
                var picker = bindable as ListPicker<T>;
                // For a value type T, newvalue is never null. Example: with T as int, 0 is looked
                // up like any other value.
                if (newvalue != null && picker != null && picker.ItemsSource != null)
                {
                    // The first item whose Value equals the new value wins; a null Value never
                    // matches.
                    var data = picker.ItemsSource.FirstOrDefault(c => object.Equals(c.Value, newvalue));
                    if (data != null)
                    {
                        picker.SelectedIndex = picker.ItemsSource.IndexOf(data);
                        picker.SelectedItem = picker.ItemsSource[picker.SelectedIndex];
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
