/*
 * Renders one order summary row. The binding context is read directly as an OrderSummary to build
 * the total-and-count label and to choose a status icon, and these are laid out with the date,
 * order ID and status description. Most text comes from bindings, but the icon and the item count
 * come from the order present when the context changed, so they change only when it changes again.
 * On appearing, the cell broadcasts the order date through MessagingCenter.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Mobile.Core.Controls;
using Mobile.Core.Converters;
using Mobile.Core.Models;
using Mobile.Core.Resources;
using Xamarin.Forms;
using OrderStatusType = TeltaLor.WebService.OrderStatusType;


namespace Mobile.Core.Views
{
    #region List item cell

    /// <summary>
    /// Default view cell for lists of orders using native list view
    /// </summary>
    public class OrderListItemCell : ViewCell
    {

		protected override void OnBindingContextChanged ()
		{
			base.OnBindingContextChanged ();

			// Cast rather than bound, because both the converter parameter and the icon switch
			// need the whole order.
			var order = (OrderSummary)BindingContext;

			var totalLabel = App.Controls.SecondaryContentLabel(null, 1, false);
			totalLabel.SetBinding(Label.TextProperty, new Binding
			{
				Path = "Total",
				ConverterParameter = order,
				Converter = new ValueConverter<string>((value, parameter) =>
				{
					// Detail count
					var itemCount = ((OrderSummary)parameter).DetailCount;
					// Items text
					var itemString = String.Format("{0:N0} {1}", itemCount, itemCount == 1
						? Labels.Item.ToLowerInvariant() 
						: Labels.Items.ToLowerInvariant());
					// Total of order items
					var price = (decimal) value;
					// Formatted total of order items (MINUS handling and tax which may result in a more expensive total)
					var subtotal = price.ToString("c", new CultureInfo(App.Identity.Market.CultureCode));

					// For example, a Total of 12.5 with DetailCount 3 under culture code en-US
					// gives $12.50 followed by the count and the lowercased Items label in
					// parentheses. A count of 1 picks the Item label instead.
					return String.Format("{0} ({1})", subtotal, itemString);
				})
			});

			// Primary content container
			var primaryContent = new List<View>
			{
            App.Controls.PrimaryContentLabel(null, 1, false)
                .Bind(Label.TextProperty, "OrderDate", value => GlobalUtilities.GetFormattedTimeDifference(
					Convert.ToDateTime(value), DateTime.Now)),

			App.Controls.SecondaryContentLabel(null, 1, false)
				.Bind(Label.TextProperty, "OrderID",
                    value => string.Format(Labels.OrderIDFormat, value)),

			totalLabel
            };

            var status = App.Controls.TertiaryContentLabel(null, 1, false)
				.Bind (Label.TextProperty, "OrderStatus.OrderStatusDescription");

			var icon = new Image();
			// Statuses outside these four groups leave the image without a source, so the icon
			// slot is blank.
			switch (order.OrderStatusID)
			{
				// Problem
				case (int)OrderStatusType.Incomplete:
				case (int)OrderStatusType.CCDeclined:
				case (int)OrderStatusType.ACHDeclined:
				case (int)OrderStatusType.Canceled:
					icon.Source = "warning.png";
					break;
				// Pending
				case (int)OrderStatusType.Pending:
				case (int)OrderStatusType.CCPending:
				case (int)OrderStatusType.ACHPending:
				case (int)OrderStatusType.PendingInventory:
					icon.Source = "pending.png";
					break;
				// Complete
				case (int)OrderStatusType.Accepted:
				case (int)OrderStatusType.Printed:
					icon.Source = "success.png";
					break;
				// Shipped
				case (int)OrderStatusType.Shipped:
					icon.Source = "shipped.png";
					break;

			}

            

			// Cell layout
			var cellLayout = new Controls.ListItemLayout {
				PrimaryIcon = icon,
				PrimaryContent = primaryContent,
				SecondaryContent = status,
				SecondaryContentWidth = 120
			};

			View = cellLayout;
		}

		protected override void OnAppearing ()
		{
			base.OnAppearing ();

			// The cell is the sender and the order date is the payload, so subscribers receive
			// each row's date as it appears.
			MessagingCenter.Send(this, "CellAppearing", ((OrderSummary)BindingContext).OrderDate);
		}
    }

    #endregion
}
