using System;
using Xamarin.Forms;

namespace Mobile.Core.ViewModels
{
    /// <summary>
    /// What a page needs of its view model: the page it belongs to and the alerts it asks the
    /// page to show.
    /// </summary>
    public interface IViewModel
    {
        Page Page { get; set; }

        event EventHandler<DisplayAlertArgs> OnDisplayAlert;
    }
}
