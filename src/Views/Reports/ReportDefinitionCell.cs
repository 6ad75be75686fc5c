/*
 * Builds a list cell that binds Title and Description by name from its binding context and shows a
 * trailing next icon.
 */
using Mobile.Core.Controls;
using Xamarin.Forms;

namespace Mobile.Core.Views.Reports
{
    /// <summary>
    /// One report (a ReportDefinition) in the report lists: its title and description.
    /// </summary>
    public class ReportDefinitionCell : ViewCell
    {
        public ReportDefinitionCell()
        {
            var title = App.Controls.PrimaryContentLabel();
            title.SetBinding(Label.TextProperty, "Title");

            var description = App.Controls.SecondaryContentLabel(null, 2, true);
            description.SetBinding(Label.TextProperty, "Description");
            // The description label hides when the bound Description is null or empty, so a report
            // without one shows only its title.
            description.SetBinding(VisualElement.IsVisibleProperty, new Binding("Description", converter: new Converters.ValueConverter<bool>(value => !string.IsNullOrEmpty(value as string))));

            View = new ListItemLayout
            {
                PrimaryContent = { title, description },
                SecondaryIcon = new Image { Source = "icon_navigate_next.png", Aspect = Aspect.AspectFit },
                SecondaryIconSize = IconSize.Half
            };
        }
    }
}
