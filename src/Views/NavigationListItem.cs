/*
 * Describes two kinds of menu entry that share name, description, icon, modal flag and indicator
 * view; one holds a page factory, the other a URL factory, and each prints as its Name.
 */
namespace Mobile.Core.Views
{
    using System;

    using Xamarin.Forms;

    public class NavigationListItem : INavigationListItem
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public string Icon { get; set; }

        /// <summary>
        /// Stored as a factory, so no page exists until the delegate is invoked.
        /// </summary>
        public Func<Page> Page { get; set; }

        public bool IsModal { get; set; }

        public View Indicator { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }

    public class ExternalNavigationListItem : INavigationListItem
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public string Icon { get; set; }

        public Func<string> Url { get; set; }

        public bool IsModal { get; set; }

        public View Indicator { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
