/*
 * Builds a horizontal row pairing a fixed-width caption label with a value label, both public so
 * callers can set their text.
 */
namespace Mobile.Core.Views
{
    using Xamarin.Forms;

    public class DefinitionListLayout : StackLayout
    {
        public Label Label;
        public Label Value;

        public DefinitionListLayout()
        {
            Orientation = StackOrientation.Horizontal;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.Fill;
            Spacing = 0;
            Padding = new Thickness(0);

            // The fixed 100-unit width keeps captions aligned across stacked rows.
            Children.Add(Label = new Label { Text = "LABEL", WidthRequest = 100 });
            Children.Add(Value = new Label());
        }
    }
}
