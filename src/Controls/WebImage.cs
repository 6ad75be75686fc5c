/*
 * Shows a remote image when ImageUrl parses as an absolute URI, and a local file otherwise. A
 * change to either property recomputes Source, so they may be set in any order.
 */
using System;
using Xamarin.Forms;

namespace Mobile.Core.Controls
{
    /// <summary>
    /// An image loaded from an address. While the address is empty or not a valid absolute URI,
    /// the default image (a bundled file) is shown instead.
    /// </summary>
    public class WebImage : Image
    {
        public static readonly BindableProperty ImageUrlProperty = BindableProperty.Create(nameof(ImageUrl), typeof(string), typeof(WebImage), null, propertyChanged: (bindable, oldValue, newValue) => ((WebImage)bindable).UpdateSource());

        public static readonly BindableProperty DefaultImageProperty = BindableProperty.Create(nameof(DefaultImage), typeof(string), typeof(WebImage), null, propertyChanged: (bindable, oldValue, newValue) => ((WebImage)bindable).UpdateSource());

        public WebImage()
        {
            // AspectFill fills the view's bounds and crops whatever overflows.
            Aspect = Aspect.AspectFill;
        }

        public string ImageUrl
        {
            get { return (string)GetValue(ImageUrlProperty); }
            set { SetValue(ImageUrlProperty, value); }
        }

        public string DefaultImage
        {
            get { return (string)GetValue(DefaultImageProperty); }
            set { SetValue(DefaultImageProperty, value); }
        }

        void UpdateSource()
        {
            Uri uri;
            // A relative address such as a bare path fails the absolute check and falls back like
            // an empty one. A remote image loads through a cached UriImageSource, and with no
            // DefaultImage the source becomes null.
            if (!string.IsNullOrEmpty(ImageUrl) && Uri.TryCreate(ImageUrl, UriKind.Absolute, out uri))
                Source = new UriImageSource { Uri = uri, CachingEnabled = true };
            else
                Source = string.IsNullOrEmpty(DefaultImage) ? null : ImageSource.FromFile(DefaultImage);
        }
    }
}
