/*
 * Shows a web address in a page filled by a single WebView, logging any navigation that does not
 * succeed. The constructor taking a content object forwards to the main one, which sets the
 * properties first because the toolbar choices read them. Back and Next items move only when the
 * web view has history that way; a modal page also gets a Done item that pops the modal stack.
 */
using System;
using Mobile.Core.Models;
using Mobile.Core.Resources;
using Xamarin.Forms;

namespace Mobile.Core.Views
{
    /// <summary>
    /// Shows a web address inside the app: the back-office pages (shop, events, autoships, point
    /// accounts, reports), enrolment and subscription. With navigation controls the toolbar
    /// offers Back and Forward through the pages browsed from there; a page opened modally gets a
    /// Close item.
    /// </summary>
    public class ExternalWebView : AuthenticatedContentPage
    {
        private readonly WebView _webView;

        /// <summary>
        /// A null content gives a page with no title or address, no navigation controls and no Done
        /// item.
        /// </summary>
        public ExternalWebView(WebViewContent content)
            : this(content?.Title, content?.Url, content != null && content.ShowNavigationControls, content != null && content.IsModal)
        {
        }

        public ExternalWebView(string title, string url, bool showNavigationControls = false, bool isModal = false)
        {
            Title = title;
            Url = url;
            ShowNavigationControls = showNavigationControls;
            IsModal = isModal;
            Padding = 0;

            _webView = new WebView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // With no address the web view gets no source and shows nothing.
            if (!string.IsNullOrEmpty(url))
                _webView.Source = new UrlWebViewSource { Url = url };

            _webView.Navigated += (sender, e) =>
            {
                if (e.Result != WebNavigationResult.Success)
                    App.Logger.Log("Web page failed to load: " + e.Url);
            };

            Content = _webView;

            if (ShowNavigationControls)
            {
                // The CanGoBack and CanGoForward checks make a tap with no history that way do
                // nothing.
                ToolbarItems.Add(NavigationItem(Labels.Back, () => { if (_webView.CanGoBack) _webView.GoBack(); }));
                ToolbarItems.Add(NavigationItem(Labels.Next, () => { if (_webView.CanGoForward) _webView.GoForward(); }));
            }

            if (IsModal)
                ToolbarItems.Add(NavigationItem(Labels.Done, async () => await Navigation.PopModalAsync()));
        }

        public string Url { get; }

        public bool ShowNavigationControls { get; }

        public bool IsModal { get; }

        /// <summary>
        /// Wraps a handler as a primary toolbar item; the handler runs on each click.
        /// </summary>
        static ToolbarItem NavigationItem(string text, Action action)
        {
            var item = new ToolbarItem { Text = text, Order = ToolbarItemOrder.Primary };
            item.Clicked += (sender, e) => action();
            return item;
        }
    }
}
