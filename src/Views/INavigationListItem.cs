/*
 * Declares a navigation list entry: name, description, icon, modal flag and a Xamarin.Forms View
 * indicator, all settable.
 */
using Xamarin.Forms;

namespace Mobile.Core.Views
{
    public interface INavigationListItem
    {
        string Name { get; set; }
        string Description { get; set; }
        string Icon { get; set; }
        bool IsModal { get; set; }
        View Indicator { get; set; }
    }
}
