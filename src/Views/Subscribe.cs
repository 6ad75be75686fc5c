/*
 * Shows a full-width subscription prompt image inside a scroll view; tapping the image pushes the
 * subscription purchase page in an in-app web view.
 */
using System;
using Mobile.Core.Cryptography;
using Mobile.Core.Gestures;
using Mobile.Core.Resources;
using Xamarin.Forms;


namespace Mobile.Core.Views
{
    public class Subscribe : AuthenticatedContentPage
    {
        public Subscribe ()
        {
            Title = "Subscription Required";
            // The file name comes from Labels with .jpg appended; AspectFit keeps the image's
            // proportions while it fills the page.
            var image = new Image
                {
                    Source = Labels.SubscribeImageFileName + ".jpg",
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

            // The factory-built recognizer runs the async callback, which pushes the purchase page
            // onto the app's navigation stack.
            image.GestureRecognizers.Add (GestureRecognizerFactory.AnimatedTapAsync (async view =>
            {
                await App.Navigation.PushAsync(new ExternalWebView("Subscriptions Purchase", "https://subscriptions.example/", true));

            }, true));

            Content = new ScrollView
            {
                Content = new StackLayout
                              {
                                  Children = {image}
                              }
            };

        }
    }
}
