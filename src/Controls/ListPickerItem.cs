namespace Mobile.Core.Controls
{
    /// <summary>
    /// The list picker item.
    /// </summary>
    public class ListPickerItem
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ListPickerItem"/> class.
        /// </summary>
        public ListPickerItem()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ListPickerItem"/> class.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <param name="description">
        /// The description.
        /// </param>
        public ListPickerItem(object value, string description)
        {
            // Value is what SelectedValue holds and matches against. Description is the shown
            // text.
            this.Value = value;
            this.Description = description;
        }

        /// <summary>
        /// Gets or sets the value
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// Gets or sets the description
        /// </summary>
        public string Description { get; set; }
    }
}
