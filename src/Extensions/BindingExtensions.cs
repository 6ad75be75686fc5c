using System;
using Mobile.Core.Converters;
using Xamarin.Forms;

namespace Mobile.Core
{
    /// <summary>
    /// Fluent bindings: each call binds one property of the receiver to a path of its
    /// BindingContext and returns the receiver, so calls can be chained in an initializer. The
    /// binding mode is the property's own default (two-way for entry text, one-way for labels).
    /// </summary>
    public static class BindingExtensions
    {
        public static T Bind<T>(this T bindable, BindableProperty property, string path, Func<object, object> convert = null)
            where T : BindableObject
        {
            var binding = new Binding(path);
            if (convert != null)
                binding.Converter = new ValueConverter<object>(convert);

            bindable.SetBinding(property, binding);
            return bindable;
        }

        public static T Bind<T>(this T bindable, BindableProperty property, string path, IValueConverter converter)
            where T : BindableObject
        {
            bindable.SetBinding(property, new Binding(path, converter: converter));
            return bindable;
        }

        /// <summary>
        /// Formats the bound value with a composite format such as "{0:N0} BV". A null or empty
        /// format binds the value as it is.
        /// </summary>
        public static T Bind<T>(this T bindable, BindableProperty property, string path, string format)
            where T : BindableObject
        {
            bindable.SetBinding(property, new Binding(path, stringFormat: string.IsNullOrEmpty(format) ? null : format));
            return bindable;
        }

        /// <summary>
        /// The parameter travels as the binding's ConverterParameter and reaches the lambda as its
        /// second argument, e.g. the row's own item, to compare with the bound selection.
        /// </summary>
        public static T Bind<T>(this T bindable, BindableProperty property, string path, object parameter, Func<object, object, object> convert)
            where T : BindableObject
        {
            bindable.SetBinding(property, new Binding(path, converter: new ValueConverter<object>(convert), converterParameter: parameter));
            return bindable;
        }

        public static T Bind<T>(this T bindable, BindableProperty property, BindingBase binding)
            where T : BindableObject
        {
            bindable.SetBinding(property, binding);
            return bindable;
        }

        /// <summary>
        /// Runs an action on the receiver and returns it, to set a property inside an expression.
        /// </summary>
        public static T With<T>(this T target, Action<T> action)
        {
            action?.Invoke(target);
            return target;
        }
    }
}
