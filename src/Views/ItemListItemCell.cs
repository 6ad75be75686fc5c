/*
 * Displays one list item as its description beside an image. The whole layout is rebuilt each time
 * the cell's binding context changes, with both views bound to the new context.
 */
using Mobile.Core.Controls;
using Mobile.Core.Converters;
using Xamarin.Forms;

namespace Mobile.Core.Views
{
    public class ItemListItemCell : ViewCell
    {
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            var itemLabel = App.Controls.MultilineLabel();
            itemLabel.SetBinding(Label.TextProperty, "ItemDescription");

            var rightIcon = new Image
            {
                Aspect = Aspect.AspectFit,
            };
            // A null or empty ImageUrl falls back to the bundled missing-image icon; any other
            // string is loaded as a URI.
            rightIcon.SetBinding(Image.SourceProperty, new Binding
            {
                Path = "ImageUrl",
                Converter = new ValueConverter<ImageSource>(value =>
                {
                    var text = value as string;
                    if (string.IsNullOrEmpty(text))
                    {
                        return ImageSource.FromFile("icon_missingimage.png");
                    }
                    return ImageSource.FromUri(new System.Uri(text));
                }),
            });

            var layout = new ListItemLayout
            {
                PrimaryIcon = rightIcon,
                PrimaryContent =
                {
                    itemLabel,
                },
            };
            // Assigning View replaces the layout built for the previous binding context.
            View = layout;
        }
    }
}
