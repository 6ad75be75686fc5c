using System;
using Xamarin.Forms;

namespace Mobile.Core.ViewModels
{
    /// <summary>
    /// A view model that supplies the row template of its page's list and handles taps on it.
    /// </summary>
    public interface IListViewViewModel
    {
        event EventHandler<ItemTappedEventArgs> ListItemTapped;

        DataTemplate GetListViewDataTemplate();

        void OnListItemTapped(object sender, ItemTappedEventArgs e);
    }
}
