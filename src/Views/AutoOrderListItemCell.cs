/*
 * Builds the row for one auto order from its AutoOrderSummary binding context: an auto-order icon
 * beside three labels for the description, the next run date and the total with its item count.
 * The whole row is rebuilt each time the binding context changes.
 */
using Mobile.Core.Controls;
using Mobile.Core.Models;
using Mobile.Core.Resources;
using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;

namespace Mobile.Core.Views
{
    public class AutoOrderListItemCell : ViewCell
    {
        #region EventHandlers
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // The labels' converters read this AutoOrderSummary for the fallback description and
            // the item count.
            AutoOrderSummary context = (AutoOrderSummary)this.BindingContext;

            Label primaryTextLabel = App.Controls.PrimaryContentLabel().Bind(Label.TextProperty, "AutoOrderDescription", (value) =>
                {
                    string description = value?.ToString();

                    if (!string.IsNullOrEmpty(description))
                    {
                        return description;
                    }

                    // With an empty description, the text becomes the frequency type's description
                    // followed by the AutoOrder label.
                    return context.FrequencyType.AutoOrderFrequencyTypeDescription + " " + Labels.AutoOrder;
                });

            Label secondaryTextLabel = App.Controls.SecondaryContentLabel().Bind(Label.TextProperty, "NextRunDate", (value) =>
                {
                    // A null NextRunDate shows "---" in place of the time difference.
                    return Labels.NextRunDate + ": " + (value != null ? GlobalUtilities.GetFormattedTimeDifference(Convert.ToDateTime(value), DateTime.Now) : "---");
                });

            // The summary is passed as the converter parameter so that DetailCount can be shown
            // next to Total.
            Label totalLabel = App.Controls.SecondaryContentLabel().Bind(Label.TextProperty, "Total", context, (value, parameter) =>
                {
                    var autoOrderSummary = (AutoOrderSummary)parameter;
                    int itemsCount = autoOrderSummary.DetailCount;
                    // Total is formatted as currency in the market's culture. For example, with
                    // en-US, a total of 25 and 3 details, the result is "$25.00 (3 items)",
                    // assuming the Items label reads "Items"; a count of 1 uses the lower-cased
                    // singular Item label.
                    return String.Format("{0} ({1})",
                    ((decimal)value).ToString("c", new CultureInfo(App.Identity.Market.CultureCode)),
                    String.Format("{0:N0} {1}", itemsCount, itemsCount == 1 ? Labels.Item.ToLowerInvariant() : Labels.Items.ToLowerInvariant()));
                });

            var autoOrdersIcon = new Image { Source = "icon_autoship.png" };

            var layout = new ListItemLayout { PrimaryIcon = autoOrdersIcon, PrimaryContent = new List<View> { primaryTextLabel, secondaryTextLabel, totalLabel } };

            this.View = layout;
        }
        #endregion EventHandlers
    }
}
