/*
 * Builds the dashboard in the constructor, with every section bound to the view model and showing
 * its own spinner, then starts the load in OnInitializing. Most sections update through bindings:
 * the volume rows and news slots are created once from the view model's collections and follow
 * their values. Upcoming promotions work differently: the view model raises
 * RenderUpcomingPromotions with a list of scores, and the page rebuilds the _promotions layout
 * from it. Taps navigate through App.Navigation, and the rank and commission pages go through the
 * Subscribed check.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Mobile.Core.Controls;
using Mobile.Core.Converters;
using Mobile.Core.Gestures;
using Mobile.Core.Models;
using Mobile.Core.Resources;
using Mobile.Core.ViewModels;
using Xamarin.Forms;

namespace Mobile.Core.Views
{
    /// <summary>
    /// The first page after sign-in: the message of the day, the next rank to reach, this
    /// period's earnings and volumes, the downline members closest to a promotion, and the latest
    /// company news. Each section shows its own spinner while it loads. Rank and earnings open the
    /// rank and commission pages (the subscription page for members without the subscription),
    /// a promotion row opens that member's profile and a news row the article.
    /// </summary>
    public class DashboardView : AuthenticatedContentPage<DashboardViewModel>
    {
        /// <summary>
        /// One source for the page's lifetime, passed to GetDashboardDataAsync when the page
        /// initializes.
        /// </summary>
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();
        /// <summary>
        /// Kept as a field because promotions arrive after the UI is built. RenderPromotions
        /// refills this same layout, which BuildUI placed between the promotions spinner and the
        /// news.
        /// </summary>
        private readonly StackLayout _promotions = new StackLayout { Spacing = 0 };

        public DashboardView()
        {
            Title = Labels.Dashboard;
            Padding = 0;
            // The rebuild is posted to the main thread, whichever thread raises the event, because
            // it adds and removes views.
            ViewModel.RenderUpcomingPromotions += (sender, scores) => Device.BeginInvokeOnMainThread(() => RenderPromotions(scores));
            // Built up front rather than after loading, so the sections and their spinners are
            // visible while the data comes in.
            Content = BuildUI();
        }

        protected override async void OnInitializing()
        {
            base.OnInitializing();

            try
            {
                await ViewModel.GetDashboardDataAsync(_cancellation);
            }
            catch (Exception ex)
            {
                // The alert text uses the innermost exception's message, obtained through
                // GetBaseException, rather than a wrapper's.
                this.LogWithAlert(ex, string.Format(Labels.Alert_GenericErrorBodyWithExceptionFormat, ex.GetBaseException().Message));
            }
        }

        View BuildUI()
        {
            var layout = new StackLayout { Spacing = 0 };

            // Greeting and message of the day
            var greeting = App.Controls.PrimaryContentLabel(isBold: true).Bind(Label.TextProperty, nameof(DashboardViewModel.CustomerFirstName));
            // The greeting line is hidden while the first name is null or empty, so no blank bold
            // line shows above the message.
            greeting.Bind(IsVisibleProperty, nameof(DashboardViewModel.CustomerFirstName), value => !string.IsNullOrEmpty(value as string));
            var message = App.Controls.MultilineLabel().Bind(Label.TextProperty, nameof(DashboardViewModel.MessageOfTheDay));
            layout.Children.Add(new ListItemLayout
            {
                PrimaryContent = new List<View> { greeting, message, Spinner(nameof(DashboardViewModel.IsMessageOfTheDayBusy)) }
            });
            layout.Children.Add(App.Controls.Separator());

            // Next rank
            layout.Children.Add(new ListItemLayout
            {
                PrimaryIcon = new Image { Source = "rank.png" },
                PrimaryIconSize = IconSize.Half,
                PrimaryContent = new List<View>
                {
                    App.Controls.PrimaryContentLabel().Bind(Label.TextProperty, nameof(DashboardViewModel.NextRankDescription)),
                    App.Controls.SecondaryContentLabel(Labels.NextRank),
                    Spinner(nameof(DashboardViewModel.IsNextRankBusy))
                },
                PrimaryGestures = new List<IGestureRecognizer>
                {
                    GestureRecognizerFactory.AnimatedTapAsync(async view => await App.Navigation.PushAsync(Subscribed(() => new RankListView())), true)
                }
            });
            layout.Children.Add(App.Controls.ListItemSeparator());

            // Earnings
            layout.Children.Add(new ListItemLayout
            {
                PrimaryIcon = new Image { Source = "commissions.png" },
                PrimaryIconSize = IconSize.Half,
                PrimaryContent = new List<View>
                {
                    App.Controls.PrimaryContentLabel().Bind(Label.TextProperty, nameof(DashboardViewModel.CurrentEarnings), new CurrencySignConverter()),
                    App.Controls.SecondaryContentLabel(Labels.CurrentEarnings),
                    Spinner(nameof(DashboardViewModel.IsCommissionsBusy))
                },
                PrimaryGestures = new List<IGestureRecognizer>
                {
                    GestureRecognizerFactory.AnimatedTapAsync(async view => await App.Navigation.PushAsync(Subscribed(() => new CommissionsListView())), true)
                }
            });
            layout.Children.Add(App.Controls.ListItemSeparator());

            // Volumes: the view model keeps the same four entries and updates their values.
            var volumes = new StackLayout { Spacing = App.Layouts.Margin / 4, Padding = new Thickness(App.Layouts.Margin) };
            // Rows are created once from the Volumes present at build time. Each row's
            // BindingContext is its own volume entry, so its value text follows updates, while the
            // description is copied only once.
            foreach (var volume in ViewModel.Volumes)
            {
                var row = new DefinitionListLayout { BindingContext = volume };
                row.Label.Text = volume.Description;
                row.Label.HorizontalOptions = LayoutOptions.FillAndExpand;
                // -1 clears any fixed label width, so the label fills the row and the value sits
                // at the right edge.
                row.Label.WidthRequest = -1;
                row.Value.HorizontalTextAlignment = TextAlignment.End;
                // N0 rounds to a whole number with group separators; for example, 12345.6 shows as
                // 12,346 in an English culture.
                row.Value.Bind(Label.TextProperty, nameof(DashboardVolumesViewModel.Value), "{0:N0}");
                volumes.Children.Add(row);
            }
            volumes.Children.Add(Spinner(nameof(DashboardViewModel.IsVolumesBusy)));
            layout.Children.Add(volumes);
            layout.Children.Add(App.Controls.Separator());

            // Upcoming promotions, filled when the view model hands them over
            layout.Children.Add(App.Controls.Subheader(Labels.UpcomingPromotions));
            layout.Children.Add(Spinner(nameof(DashboardViewModel.IsUpcomingPromotionsBusy)));
            layout.Children.Add(_promotions);
            layout.Children.Add(App.Controls.Separator());

            // Company news: five slots; an unused slot has no news item ID and stays hidden.
            layout.Children.Add(App.Controls.Subheader(Labels.News));
            layout.Children.Add(Spinner(nameof(DashboardViewModel.IsCompanyNewsBusy)));
            // Rows are made for the slots present at build time. The tap reads CompanyNewsItemID
            // when it happens, so it opens whatever item the slot holds at that moment.
            foreach (var item in ViewModel.CompanyNewsItems)
            {
                // Unread items are bold, and a value that is not a bool also counts as unread. The
                // date below is shown relative to DateTime.Now at the moment the binding updates,
                // not refreshed as time passes.
                var title = App.Controls.PrimaryContentLabel()
                    .Bind(Label.TextProperty, nameof(DashboardCompanyNewsItemViewModel.Title))
                    .Bind(Label.FontAttributesProperty, nameof(DashboardCompanyNewsItemViewModel.IsRead), isRead => isRead is bool && (bool)isRead ? FontAttributes.None : FontAttributes.Bold);
                var date = App.Controls.SecondaryContentLabel()
                    .Bind(Label.TextProperty, nameof(DashboardCompanyNewsItemViewModel.CreatedDate), value => value is DateTime ? GlobalUtilities.GetFormattedTimeDifference((DateTime)value, DateTime.Now) : string.Empty);

                var row = new ListItemLayout
                {
                    BindingContext = item,
                    Flat = true,
                    PrimaryContent = new List<View> { title, date },
                    PrimaryGestures = new List<IGestureRecognizer>
                    {
                        GestureRecognizerFactory.AnimatedTapAsync(async view => await App.Navigation.PushAsync(new NewsDetailView(item.CompanyNewsItemID)), true)
                    }
                }.Bind(IsVisibleProperty, nameof(DashboardCompanyNewsItemViewModel.CompanyNewsItemID), id => id is int && (int)id != 0);
                layout.Children.Add(row);
            }
            layout.Children.Add(App.Controls.HorizontalSpacer(App.Layouts.Margin));

            return new ScrollView { Content = layout };
        }

        void RenderPromotions(List<CustomerRankScore> scores)
        {
            // Each call replaces the previous list, so a repeated event does not stack duplicate
            // rows.
            _promotions.Children.Clear();

            for (var i = 0; i < scores.Count; i++)
            {
                var score = scores[i];
                // Separators go only between rows: three scores give three rows and two
                // separators.
                if (i > 0)
                    _promotions.Children.Add(App.Controls.ListItemSeparator());

                // A score without a rank shows an empty rank name, leaving just the scores; for
                // example, RankScore 1200 and TotalScore 1500 read " (1,200 / 1,500)".
                var rank = score.Rank != null ? score.Rank.RankDescription : string.Empty;
                _promotions.Children.Add(new ListItemLayout
                {
                    PrimaryIcon = new Avatar(score.CustomerID),
                    PrimaryContent = new List<View>
                    {
                        App.Controls.PrimaryContentLabel(score.FullName),
                        App.Controls.SecondaryContentLabel(string.Format("{0} ({1:N0} / {2:N0})", rank, score.RankScore, score.TotalScore))
                    },
                    PrimaryGestures = new List<IGestureRecognizer>
                    {
                        GestureRecognizerFactory.AnimatedTapAsync(async view => await App.Navigation.PushAsync(new CustomerView(score.CustomerID)), true)
                    }
                });
            }
        }

        /// <summary>
        /// The page itself for subscribed members (the same test as the menu), the subscription
        /// offer for the others.
        /// </summary>
        static Page Subscribed(Func<Page> page)
        {
            // The page is passed as a factory so it is constructed only when the member passes the
            // check; with no identity the subscription page is shown.
            return App.Identity != null && App.Identity.SubscriptionID == 6 ? page() : new Subscribe();
        }

        static View Spinner(string busyPath)
        {
            // IsRunning and IsVisible are bound to the same flag, so an idle spinner takes no
            // space in the stack.
            return new ActivityIndicator { Color = App.Colors.Primary, HorizontalOptions = LayoutOptions.Center }
                .Bind(ActivityIndicator.IsRunningProperty, busyPath)
                .Bind(IsVisibleProperty, busyPath);
        }
    }
}
