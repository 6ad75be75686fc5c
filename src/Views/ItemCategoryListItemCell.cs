using Mobile.Core.Controls;
using Xamarin.Forms;

namespace Mobile.Core.Views
{
    /// <summary>
    /// One shop category (a WebCategory) in the category lists of the order and autoship shops.
    /// </summary>
    public class ItemCategoryListItemCell : ViewCell
    {
        public ItemCategoryListItemCell()
        {
            var description = App.Controls.PrimaryContentLabel();
            description.SetBinding(Label.TextProperty, "WebCategoryDescription");

            View = new ListItemLayout
            {
                PrimaryContent = { description },
                SecondaryIcon = new Image { Source = "icon_navigate_next.png", Aspect = Aspect.AspectFit },
                SecondaryIconSize = IconSize.Half
            };
        }
    }
}
