/*
 * Builds an About page with a row for the app version and a developer row that opens a website
 * when tapped. The rows are stacked in a scroll view with separators between them. The constructor
 * sets only the title. OnInitializing builds the layout by calling OnInitializingSuccessAsync and
 * shows any exception in a logged alert.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

using Mobile.Core.Controls;
using Mobile.Core.Gestures;
using Mobile.Core.Helpers;
using Mobile.Core.Resources;

namespace Mobile.Core.Views
{
    public class AboutView : AuthenticatedContentPage
    {
        public AboutView()
            : base()
        {
            this.Title = Labels.About;
        }

        /// <summary>
        /// This is async void, so nothing awaits it. The try/catch is the only place exceptions
        /// from building the layout are observed. The base initialization runs first.
        /// </summary>
        protected override async void OnInitializing()
        {
            base.OnInitializing();

            try
            {
                await this.OnInitializingSuccessAsync();
            }
            catch (Exception ex)
            {
                this.LogWithAlert(ex, String.Format(Labels.Alert_GenericErrorBodyWithExceptionFormat, ex.Message));
            }
        }

        protected override async Task OnInitializingSuccessAsync()
        {
            var scrollLayout = new ScrollView
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
            };

            var contentLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Spacing = 0,
            };

            // Builds one row with the title as its main label. The row gets a tap gesture only
            // when an action is given; otherwise its secondary icon is cleared. The description is
            // added as a second label only when it is non-empty.
            Func<string, string, Action, ListItemLayout> getAboutItem = (title, description, clicked) =>
            {
                var layout = new ListItemLayout
                {
                    PrimaryContent = new List<View>
                    {
                        App.Controls.PrimaryContentLabel(title),
                    },
                };

                if (clicked != null)
                {
                    layout.PrimaryGestures = new List<IGestureRecognizer>
                    {
                        GestureRecognizerFactory.AnimatedTap(sender =>
                        {
                            clicked();
                        }),
                    };
                }
                else
                {
                    layout.SecondaryIcon = null;
                }

                if (!string.IsNullOrEmpty(description))
                {
                    layout.PrimaryContent.Add(App.Controls.SecondaryContentLabel(description));
                }

                return layout;
            };

            var items = new List<View>
            {
                getAboutItem(Labels.Version, App.Build.VersionName, null),
                getAboutItem(Labels.Developer, "Solnenia Office", () =>
                {
                    Device.OpenUri(new Uri("http://www.solnenia.com"));
                }),
            };
            
            foreach (var view in items)
            {
                // A separator is added only before rows after the first, so two rows give row,
                // separator, row.
                if (contentLayout.Children.Count > 0)
                {
                    contentLayout.Children.Add(App.Controls.Separator());
                }

                contentLayout.Children.Add(view);
            }

            scrollLayout.Content = contentLayout;
            this.Content = scrollLayout;
        }
    }
}
