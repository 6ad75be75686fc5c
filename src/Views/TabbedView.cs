/*
 * A tabbed page with a title, zero padding, a white background and five fixed tab name strings as
 * its ItemsSource.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace Mobile.Core.Views
{
    public class TabbedView : TabbedPage
    {
        public TabbedView ()
        {
            this.Title = "Tabbed Page";
            this.Padding = 0;
            this.BackgroundColor = Color.White;
            this.ItemsSource = new List<string>() { "First Tab", "Second Tab", "Third Tab", "Fourth Tab", "Fifth Tab" };
        }

    }
}
