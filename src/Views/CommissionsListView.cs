/*
 * Lists the member's commissions and shows one commission's bonuses. The list page loads the
 * commissions when first initialized, binds a ListView to them and pushes a detail page for the
 * tapped commission. The detail page loads that commission's bonuses through its own view model
 * and lays them out as label-and-amount rows ending in a total. On both pages a failed load clears
 * the busy flag, shows an alert and still builds the UI, so the page leaves its loading state.
 */
using System;
using System.Collections.Generic;
using Mobile.Core.Controls;
using Mobile.Core.Converters;
using Mobile.Core.Models;
using Mobile.Core.Resources;
using Mobile.Core.ViewModels;
using Xamarin.Forms;

namespace Mobile.Core.Views
{
    /// <summary>
    /// The member's commissions, newest period first as the service returns them: the period,
    /// the rank paid at and the total. A row opens the commission's bonuses.
    /// </summary>
    public class CommissionsListView : AuthenticatedContentPage<CommissionsListViewModel>
    {
        public CommissionsListView()
        {
            Title = Labels.Commissions;
            Padding = 0;
            Content = new LoadingLayout();
        }

        protected override async void OnInitializing()
        {
            base.OnInitializing();

            try
            {
                await ViewModel.GetCommissionsAsync();
            }
            catch (Exception ex)
            {
                // Cleared here so a failed load does not leave the page marked busy; BuildUI still
                // runs below and replaces the loading layout.
                ViewModel.IsBusy = false;
                this.LogWithAlert(ex, Labels.Error_LoadingListFailed);
            }

            BuildUI();
        }

        void BuildUI()
        {
            var list = new ListView
            {
                HasUnevenRows = true,
                ItemTemplate = new DataTemplate(typeof(CommissionCell))
            }.Bind(ListView.ItemsSourceProperty, nameof(CommissionsListViewModel.Commissions));
            // The list shows only with at least one commission, and the empty layout below only
            // with exactly zero. When Commissions is null both tests are false, so neither shows.
            list.Bind(IsVisibleProperty, nameof(CommissionsListViewModel.Commissions), value => (value as List<ICommission>)?.Count > 0);

            // Clearing the selection keeps the tapped row from staying highlighted and lets the
            // same row be tapped again.
            list.ItemTapped += async (sender, e) =>
            {
                ((ListView)sender).SelectedItem = null;

                var commission = e.Item as ICommission;
                // Items that are not an ICommission are ignored rather than opening a detail page.
                if (commission != null)
                    await App.Navigation.PushAsync(new CommissionsDetailView(commission));
            };

            var empty = new EmptyListLayout(Labels.Empty, "emptylist_orders.png")
                .Bind(IsVisibleProperty, nameof(CommissionsListViewModel.Commissions), value => (value as List<ICommission>)?.Count == 0);

            Content = new Grid { Children = { list, empty } };
        }

        class CommissionCell : ViewCell
        {
            public CommissionCell()
            {
                var period = App.Controls.PrimaryContentLabel().Bind(Label.TextProperty, "Period.PeriodDescription");
                var rank = App.Controls.SecondaryContentLabel().Bind(Label.TextProperty, "PaidRank.RankDescription");
                // The total goes through CurrencySignConverter and sits right-aligned in the
                // 110-wide secondary column, so amounts line up down the list.
                var total = App.Controls.PrimaryContentLabel(isBold: true).Bind(Label.TextProperty, nameof(ICommission.Total), new CurrencySignConverter());
                total.HorizontalTextAlignment = TextAlignment.End;

                View = new ListItemLayout
                {
                    PrimaryContent = new List<View> { period, rank },
                    SecondaryContent = total,
                    SecondaryContentWidth = 110
                };
            }
        }
    }

    /// <summary>
    /// One commission: its period, the rank paid at and the bonuses that make up the total.
    /// </summary>
    public class CommissionsDetailView : AuthenticatedContentPage<CommissionsDetailViewModel>
    {
        public CommissionsDetailView(ICommission commission)
        {
            // The commission is handed to the view model in the constructor, so it is in place
            // when OnInitializing loads its details.
            ViewModel.Commission = commission;
            // Falls back to the generic label when the commission or its period is null.
            Title = commission?.Period?.PeriodDescription ?? Labels.Commissions;
            Padding = 0;
            Content = new LoadingLayout();
        }

        protected override async void OnInitializing()
        {
            base.OnInitializing();

            try
            {
                await ViewModel.GetCommissionsDetailsAsync();
            }
            catch (Exception ex)
            {
                ViewModel.IsBusy = false;
                this.LogWithAlert(ex, Labels.Error_LoadingListFailed);
            }

            BuildUI();
        }

        void BuildUI()
        {
            var commission = ViewModel.Commission;
            var currency = new CurrencySignConverter();
            // Calls the converter directly to get plain strings, because the rows built here are
            // filled once and not bound.
            Func<object, string> money = value => (string)currency.Convert(value, typeof(string), null, null);

            var layout = new StackLayout { Spacing = App.Layouts.Margin / 4, Padding = new Thickness(App.Layouts.Margin) };

            Action<string, string> addRow = (label, value) =>
            {
                var row = new DefinitionListLayout();
                row.Label.Text = label;
                // A width of -1 clears any fixed label width. With FillAndExpand the label then
                // takes the spare space, and the value is pushed to the right edge.
                row.Label.WidthRequest = -1;
                row.Label.HorizontalOptions = LayoutOptions.FillAndExpand;
                row.Value.Text = value;
                row.Value.HorizontalTextAlignment = TextAlignment.End;
                layout.Children.Add(row);
            };

            layout.Children.Add(App.Controls.SubheaderLabel(Labels.Rank));
            layout.Children.Add(App.Controls.PrimaryContentLabel().Bind(Label.TextProperty, "PaidRank.RankDescription"));
            layout.Children.Add(App.Controls.Separator(App.Layouts.Margin / 2, App.Layouts.Margin / 2));

            layout.Children.Add(App.Controls.SubheaderLabel(Labels.Commissions));
            // A null Bonuses is treated as an empty array, which leads to the empty label instead
            // of rows.
            var bonuses = ViewModel.Bonuses ?? new CommissionBonus[0];
            foreach (var bonus in bonuses)
                addRow(bonus.BonusDescription, money(bonus.Amount));
            if (bonuses.Length == 0)
                layout.Children.Add(App.Controls.SecondaryContentLabel(Labels.Empty));

            // After this separator comes the total row. It uses the estimate wording when the view
            // model reports a real-time commission, and shows zero when there is no commission.
            layout.Children.Add(App.Controls.Separator(App.Layouts.Margin / 2, App.Layouts.Margin / 2));

            // An open period's total is still an estimate.
            addRow(ViewModel.IsRealTimeCommission ? Labels.EstimatedTotal : Labels.Total, money(commission != null ? commission.Total : 0m));

            Content = new ScrollView { Content = layout };
        }
    }
}
