using Mobile.Core.Views;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Mobile.Core.ViewModels
{
    /// <summary>
    /// IEditable implementation for primitives and non-editable types
    /// </summary>
    public class DefaultEditable : ViewModel, IEditable
    {
        #region Private Variables
        private object _data;
        private List<EditableField> _editableFields;
        private string _defaultLabel;
        #endregion
        #region Constructor
        /// <summary>
        /// Default Constructor - Accepts an Object as its data parameter
        /// </summary>
        /// <param name="data"></param>
        public DefaultEditable(object data)
        {
            _data = data;
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Create a DefaultEditable out of the specified type, upcasting it to a known type 
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="editableData"></param>
        /// <returns></returns>
        public static IEditable Create<T>(T editableData)
        {
            // This wraps any value, including one that already implements IEditable. EditorFactory
            // checks for that case before calling here.
            return new DefaultEditable(editableData);
        }

        /// <summary>
        /// Returns a List of all EditableFields
        /// </summary>
        /// <returns></returns>
        public List<EditableField> GetFields()
        {
            // The fields are built on the first call and cached. Label and value text are captured
            // then, so a later change to DefaultLabel does not reach the returned field.
            if (_editableFields == null)
            {
                _editableFields = new List<EditableField>
                {
                    new EditableField
                    {
                        Label = DefaultLabel,
                        Value = _data.ToString()
                    }
                };
            }

            return _editableFields;
        }

        /// <summary>
        /// Returns the default label for this object
        /// </summary>
        public string DefaultLabel
        {
            set
            {
                if (string.Equals(_defaultLabel, value))
                    return;

                _defaultLabel = value;
                OnPropertyChanged();
            }
            get { return _defaultLabel; }
        }

        /// <summary>
        /// Returns an AuthenticatedContentPage for editing the current field  
        /// </summary>
        /// <returns></returns>
        public AuthenticatedContentPage GetEditor()
        {
            // Each call creates a new page and view model, but they all wrap this same instance
            // and its cached fields.
            return new DefaultEditor(new EditorViewModel(this));
        }

        /// <summary>
        /// Save the associated EditableFields
        /// </summary>
        /// <returns></returns>
        public async Task SaveAsync()
        {
            //we don't actually save anything for a default object
            await Task.FromResult(true);
        }
        #endregion
    }
}
