using Mobile.Core.Controls;
using Mobile.Core.Converters;
using Xamarin.Forms;

namespace Mobile.Core.Views
{
    /// <summary>
    /// One phone contact (a ContactViewModel) in the import list: the name, a phone number, and a
    /// check mark while it is selected for import.
    /// </summary>
    public class ContactListItemCell : ViewCell
    {
        public ContactListItemCell()
        {
            var name = App.Controls.PrimaryContentLabel();
            name.SetBinding(Label.TextProperty, "FullName");

            // The mobile number is shown first, as it is the one the lead can be texted on.
            var phone = App.Controls.SecondaryContentLabel();
            phone.SetBinding(Label.TextProperty, new Binding(".", converter: new ValueConverter<string>(value =>
            {
                var contact = value as ViewModels.ContactViewModel;
                if (contact == null)
                    return string.Empty;

                return !string.IsNullOrEmpty(contact.MobilePhone) ? contact.MobilePhone
                    : !string.IsNullOrEmpty(contact.Phone) ? contact.Phone
                    : contact.Phone2 ?? string.Empty;
            })));

            var selected = App.Controls.SecondaryContentLabel("\u2713");
            selected.TextColor = App.Colors.Primary;
            selected.FontAttributes = FontAttributes.Bold;
            selected.HorizontalTextAlignment = TextAlignment.End;
            selected.SetBinding(VisualElement.IsVisibleProperty, "IsSelected");

            var check = new Image { Aspect = Aspect.AspectFit };
            check.SetBinding(Image.SourceProperty, "ImageName");
            check.SetBinding(VisualElement.IsVisibleProperty, "IsSelected");

            View = new ListItemLayout
            {
                PrimaryContent = { name, phone },
                SecondaryContent = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.End,
                    Spacing = 4,
                    Children = { selected, check }
                },
                SecondaryContentWidth = 48
            };
        }
    }
}
