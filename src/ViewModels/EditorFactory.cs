using Mobile.Core.Views;

namespace Mobile.Core.ViewModels
{
    /// <summary>
    /// A Static class to aid in creating DefaultEditable instances
    /// </summary>
    public static class EditorFactory
    {
        /// <summary>
        /// Create an AuthenticatedContentPage out of the specified type, going off its underlying IEditable implementation
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="editableData"></param>
        /// <returns></returns>
        public static AuthenticatedContentPage Create<T>(T editableData)
        {
            //upcast editableData if it isn't an IEditable, to an IEditable downcasted from DefaultEditable.Create<T>()
            var editableDocument = (editableData as IEditable) ?? DefaultEditable.Create(editableData);
            // Any value that is not an IEditable is wrapped, null included. A null only fails
            // later, when the default editor builds its fields.
            return editableDocument.GetEditor();
        }
    }
}
