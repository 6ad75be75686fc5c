using System;

namespace Mobile.Core.ViewModels
{
    /// <summary>
    /// Simple descriptor class for an IEditable instance, which is based on EditableField instances
    /// </summary>
    public class EditorViewModel : ViewModel
    {
        #region Private Variables
        private IEditable _editableData;
        #endregion
        #region Events
        /// <summary>
        /// Raised only through OnEditorSaved.
        /// </summary>
        public event EventHandler<EditorSavedEventArgs> EditorSaved;
        #endregion
        #region Constructor
        /// <summary>
        /// Default Constructor - Accepts an IEditable instance to define its data parameter
        /// </summary>
        /// <param name="editableData"></param>
        public EditorViewModel(IEditable editableData)
        {
            _editableData = editableData;
        }
        #endregion
        #region Properties
        /// <summary>
        /// Editable Data to be used by the parent AuthenticatedContentPage for rendering EditableFields
        /// </summary>
        public IEditable EditableData
        {
            get { return _editableData; }
            set
            {
                // The comparison is by reference, so assigning a different but equivalent instance
                // still raises PropertyChanged.
                if (ReferenceEquals(_editableData, value))
                    return;

                _editableData = value;
                OnPropertyChanged();
            }
        }
        #endregion
        #region Event Handlers
        protected virtual void OnEditorSaved(EditorSavedEventArgs e)
        {
            // The handler is copied to a local so an unsubscribe between the check and the call
            // cannot cause a null invocation.
            var handler = EditorSaved;
            if (handler != null) handler(this, e);
        }
        #endregion
    }

    /// <summary>
    /// Object for handling emission of saved data
    /// </summary>
    public class EditorSavedEventArgs : EventArgs
    {
        #region Private Variables
        private readonly object data;
        #endregion
        #region Constructor
        /// <summary>
        /// Default Constructor - Accepts both a message and saved data 
        /// </summary>
        /// <param name="message"></param>
        /// <param name="data"></param>
        public EditorSavedEventArgs(string message, object data)
        {
            // Message keeps a public setter, so handlers can change it after the args are built.
            Message = message;
            this.data = data;
        }
        #endregion
        #region Properties
        /// <summary>
        /// Message, generally used for exposing errors
        /// </summary>
        public string Message { get; set; }
        #endregion
    }
}
