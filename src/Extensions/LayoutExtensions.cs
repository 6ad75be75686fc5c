using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Mobile.Core
{
    public static class LayoutExtensions
    {
        /// <summary>
        /// Adds the view a factory builds, so a child can be made in a block of its own:
        /// Children.Add(() => { ...; return view; }), a method group, or a lambda inside a
        /// collection initializer. The factory runs at once.
        /// </summary>
        public static void Add(this ICollection<View> children, Func<View> factory)
        {
            if (factory == null) throw new ArgumentNullException(nameof(factory));

            var view = factory();
            if (view != null)
                children.Add(view);
        }
    }
}
