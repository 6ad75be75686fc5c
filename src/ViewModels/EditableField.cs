using Mobile.Core.Converters;
using Xamarin.Forms;

namespace Mobile.Core.ViewModels
{
    /// <summary>
    /// Basic object for defining editable fields and their values
    /// </summary>
    public class EditableField : ViewModel
    {
        #region Private Variables
        private IValueConverter _converter;
        private object _value;
        private string _label;
        /// <summary>
        /// Fields use the Chat keyboard unless a caller sets another one.
        /// </summary>
        private Keyboard _keyboard = Keyboard.Chat;
        #endregion
        #region Constructor
        /// <summary>
        /// Default Constructor - Accepts an IValueConverter instance to assign to the sent EditableField
        /// </summary>
        /// <param name="converter"></param>
        public EditableField(IValueConverter converter)
        {
            // The converter is fixed for the field's lifetime and is attached to every Binding
            // this field returns.
            _converter = converter;
        }

        /// <summary>
        /// Default Constructor - Uses the default type-safe converter implementation (DefaultEditorConverter)
        /// </summary>
        public EditableField() : this(new DefaultEditorConverter()) { }
        #endregion
        #region Properties  
        /// <summary>
        /// Value of the EditableField - binds to the TextEntry.Text option on the associated Editor page
        /// </summary>
        public object Value
        {
            get { return _value; }
            set
            {
                // Both sides are typed object, so != compares references. Two separately boxed 5s
                // are different references, so a value-type assignment always raises
                // PropertyChanged.
                if (_value != value)
                {
                    _value = value;
                    OnPropertyChanged();
                }
            }
        }

        public Keyboard Keyboard
        {
            get { return _keyboard; }
            set
            {
                if (_keyboard != value)
                {
                    _keyboard = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Display Label for the EditableField
        /// </summary>
        public string Label
        {
            get { return _label; }
            set
            {
                // Both sides are strings here, so != compares content and an equal label raises
                // nothing.
                if (_label != value)
                {
                    _label = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// The bindable value for the control's Text field in the associated Editor view
        /// </summary>
        public Binding Binding
        {
            get
            {
                // A new Binding is created on each read. Its "Value" path resolves against the
                // control's BindingContext, which has to be this field for the converter to be
                // applied to this value.
                return new Binding
                {
                    Path = "Value",
                    Converter = _converter
                };
            }
        }
        #endregion
    }
}
