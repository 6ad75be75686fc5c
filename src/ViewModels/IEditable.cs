using System.Collections.Generic;
using System.Threading.Tasks;
using Mobile.Core.Views;

namespace Mobile.Core.ViewModels
{
    /// <summary>
    /// Data that can be edited in a page of its own: the fields to show, the page that edits
    /// them and the save of the result.
    /// </summary>
    public interface IEditable
    {
        string DefaultLabel { get; set; }

        bool IsBusy { get; set; }

        List<EditableField> GetFields();

        AuthenticatedContentPage GetEditor();

        Task SaveAsync();
    }
}
