/*
 * Loads the ranks, the customer and the customer's rank progress one after another, then joins
 * them into RankRow values sorted by rank ID and shows them in a ListView of RankCell. A failure
 * at any load replaces the loading view with an error layout. Tapping a row fetches that rank's
 * qualification requirements and shows them in an alert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Mobile.Core.Controls;
using Mobile.Core.Converters;
using Mobile.Core.Models;
using Mobile.Core.Resources;
using Xamarin.Forms;

namespace Mobile.Core.Views
{
    /// <summary>
    /// The company's ranks in order, with a customer's current rank marked and their progress
    /// toward each rank: the signed-in customer's from the menu, another customer's from the wall.
    /// Tapping a rank shows what the customer has and still needs to qualify for it.
    /// </summary>
    public class RankListView : AuthenticatedContentPage
    {
        /// <summary>
        /// Every data call on this page asks about this customer, and it is fixed for the page's
        /// life.
        /// </summary>
        private readonly int _customerID;

        /// <summary>
        /// The menu's entry passes the signed-in customer and no name, so the title falls back to
        /// Rank.
        /// </summary>
        public RankListView()
            : this(App.Identity.CustomerID, null)
        {
        }

        /// <summary>
        /// customerName titles the page; without one the page is titled Rank.
        /// </summary>
        public RankListView(int customerID, string customerName)
        {
            _customerID = customerID;
            Title = string.IsNullOrEmpty(customerName) ? Labels.Rank : customerName;
            Padding = 0;
            // This placeholder stays until OnInitializing replaces Content with the list, an empty
            // layout or an error layout.
            Content = new LoadingLayout();
        }

        protected override async void OnInitializing()
        {
            base.OnInitializing();

            try
            {
                // A null rank or progress result becomes an empty array, so the joins below never
                // see null.
                var ranks = await App.DataService.GetRanksAsync() ?? new Rank[0];
                var customer = await App.DataService.GetCustomerAsync(_customerID);
                // The rank object's ID is preferred over the plain RankID, and the value is 0 when
                // no customer comes back.
                var currentRankID = customer?.Rank?.RankID ?? customer?.RankID ?? 0;
                var progress = await App.DataService.GetCustomerRanksProgress(_customerID) ?? new CustomerRankProgress[0];

                // A rank counts as reached when its ID is below the current one, and Progress is
                // the first matching entry or 0 when there is none. For example, with current ID 3
                // and an entry of 0.5 for rank 4, rank 2 is reached, rank 3 is current and rank 4
                // shows 0.5.
                var rows = ranks
                    .OrderBy(r => r.RankID)
                    .Select(r => new RankRow(r, r.RankID == currentRankID, r.RankID < currentRankID, progress.FirstOrDefault(p => p.RankID == r.RankID)?.Progress ?? 0m))
                    .ToList();

                BuildUI(rows);
            }
            catch (Exception ex)
            {
                Content = new EmptyListLayout(Labels.Error_LoadingListFailed, "emptylist_users.png");
                this.LogWithAlert(ex, Labels.Error_LoadingListFailed);
            }
        }

        void BuildUI(List<RankRow> rows)
        {
            // With no ranks at all, an empty-list message is shown instead of a blank ListView.
            if (rows.Count == 0)
            {
                Content = new EmptyListLayout(Labels.Empty, "emptylist_users.png");
                return;
            }

            var list = new ListView
            {
                HasUnevenRows = true,
                ItemsSource = rows,
                ItemTemplate = new DataTemplate(typeof(RankCell))
            };

            // Clearing SelectedItem drops the row highlight after each tap, and the tapped row's
            // rank then drives the alert.
            list.ItemTapped += async (sender, e) =>
            {
                ((ListView)sender).SelectedItem = null;

                var row = e.Item as RankRow;
                if (row != null)
                    await ShowQualificationsAsync(row.Rank);
            };

            Content = list;
        }

        async Task ShowQualificationsAsync(Rank rank)
        {
            try
            {
                var qualification = await App.DataService.GetCustomerRankQualificationsAsync(_customerID, rank.RankID);
                // A null qualification is treated as having no requirements.
                var requirements = qualification?.Requirements ?? new RankRequirement[0];

                var text = new StringBuilder();
                foreach (var requirement in requirements)
                {
                    // Each line reads mark, description, then actual / required, with a check mark
                    // when the requirement is met and a bullet when it is not.
                    text.AppendFormat("{0} {1}: {2} / {3}",
                        requirement.IsQualified ? "\u2713" : "\u2022",
                        requirement.Description,
                        requirement.ActualValue,
                        requirement.RequiredValue);
                    text.AppendLine();
                }

                // With no requirements, the alert shows a check mark only when the qualification
                // exists and is met, and Labels.Empty otherwise.
                if (requirements.Length == 0)
                    text.Append(qualification != null && qualification.IsQualified ? "\u2713" : Labels.Empty);

                // Trim drops the newline left after the last requirement line.
                await DisplayAlert(rank.RankDescription, text.ToString().Trim(), Labels.OK);
            }
            catch (Exception ex)
            {
                this.LogWithAlert(ex, Labels.Error_LoadingListFailed);
            }
        }

        /// <summary>
        /// A rank as listed: the customer's current rank is marked, ranks below it count as
        /// reached, and Progress is the fraction of the rank's qualification score (0.72 = 72%).
        /// </summary>
        public class RankRow
        {
            public RankRow(Rank rank, bool isCurrent, bool isReached, decimal progress)
            {
                Rank = rank;
                IsCurrent = isCurrent;
                IsReached = isReached;
                Progress = progress;
            }

            public Rank Rank { get; }
            public bool IsCurrent { get; }
            public bool IsReached { get; }
            public decimal Progress { get; }

            public string RankDescription
            {
                get { return Rank.RankDescription; }
            }

            public string Status
            {
                // The row shows a star for the current rank or a check for a reached one, then
                // Progress as a whole percent: 0.72m gives "★ 72%" in an en-US culture.
                get { return (IsCurrent ? "\u2605 " : IsReached ? "\u2713 " : string.Empty) + Progress.ToString("P0"); }
            }
        }

        class RankCell : ViewCell
        {
            public RankCell()
            {
                var description = App.Controls.PrimaryContentLabel();
                description.SetBinding(Label.TextProperty, nameof(RankRow.RankDescription));
                // Bold marks the current rank, and any value that is not a bool gives normal text.
                description.SetBinding(Label.FontAttributesProperty, new Binding(nameof(RankRow.IsCurrent), converter: new ValueConverter<FontAttributes>(value => value is bool && (bool)value ? FontAttributes.Bold : FontAttributes.None)));

                var status = App.Controls.SecondaryContentLabel();
                status.HorizontalTextAlignment = TextAlignment.End;
                status.TextColor = App.Colors.Primary;
                status.SetBinding(Label.TextProperty, nameof(RankRow.Status));

                View = new ListItemLayout
                {
                    PrimaryContent = { description },
                    SecondaryContent = status,
                    SecondaryContentWidth = 80
                };
            }
        }
    }
}
