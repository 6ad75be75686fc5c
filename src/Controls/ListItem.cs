namespace Mobile.Core.Controls
{
    /// <summary>
    /// The list item.
    /// </summary>
    /// <typeparam name="T">
    /// The generic type.
    /// </typeparam>
    public class ListItem<T>
    {
        /// <summary>
        /// Gets or sets the value
        /// </summary>
        public T Value { get; set; }

        /// <summary>
        /// Gets or sets the description
        /// </summary>
        public string Description { get; set; }
    }
}
