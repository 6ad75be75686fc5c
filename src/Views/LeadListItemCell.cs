/*
 * Builds the row for a lead in a list: one label showing the lead's FullName, plus Edit, View and
 * Delete context actions. Everything is rebuilt whenever the binding context changes. Each action
 * reads the lead from its CommandParameter, which is bound to the context itself; View and Edit
 * push detail or edit pages, while Delete removes the lead through the data service and then
 * broadcasts "LeadDeleted".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mobile.Core.Converters;
using Mobile.Core.Controls;
using Mobile.Core.Resources;
using Mobile.Core.ViewModels;

using Xamarin.Forms;

namespace Mobile.Core.Views
{
    public class LeadListItemCell : ViewCell
    {
        protected override void OnBindingContextChanged()
        {
            // A null context is skipped entirely, without calling the base method, leaving the
            // previous View and actions in place.
            if (BindingContext == null) { return; }
            base.OnBindingContextChanged();

            var displayName = App.Controls.PrimaryContentLabel();
            displayName.Bind(Label.TextProperty, "FullName", new ValueConverter<string>(value =>
            {
                // Blank or whitespace names show the Labels.UnnamedLead text in parentheses and
                // switch the label to italic.
                var text = (string)value;
                if (string.IsNullOrWhiteSpace(text))
                {
                    text = "(" + Labels.UnnamedLead + ")";
                    displayName.FontAttributes = FontAttributes.Italic;
                }

                return text;
            }));

            var layout = new ListItemLayout
            {
                PrimaryContent = new List<View> { displayName }
            };

            var viewAction = new MenuItem
            {
                Text = "View",
            };
            // Binding to "." makes the parameter the row's own context; if that is not a
            // LeadViewModel the cast yields null and the click does nothing.
            viewAction.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
            viewAction.Clicked += async delegate(object sender, EventArgs e)
            {
                var lead = (sender as MenuItem).CommandParameter as LeadViewModel;
                if (lead != null)
                {
                    // The detail view is pushed without animation and receives only the ID, while
                    // the editor receives the whole view model.
                    await App.Navigation.PushAsync(new LeadDetailView(lead.LeadID), animated: false);
                }
            };

            var editAction = new MenuItem
            {
                Text = "Edit",
            };
            editAction.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
            editAction.Clicked += async delegate(object sender, EventArgs e)
            {
                var lead = (sender as MenuItem).CommandParameter as LeadViewModel;
                if (lead != null)
                {
                    await App.Navigation.PushAsync(new LeadEditView(lead));
                }
            };

            var deleteAction = new MenuItem
            {
                Text = "Delete",
                IsDestructive = true,
            };
            deleteAction.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
            deleteAction.Clicked += async delegate(object sender, EventArgs e)
            {
                var lead = (sender as MenuItem).CommandParameter as LeadViewModel;
                if (lead != null)
                {
                    // "LeadDeleted" is sent only after the delete completes. If DeleteLeadAsync
                    // throws, no message goes out and the error is shown instead.
                    try
                    {
                        await App.DataService.DeleteLeadAsync(lead.ToLead());
                        MessagingCenter.Send<LeadViewModel>(lead, "LeadDeleted");
                    }
                    catch (Exception ex)
                    {
                        // The alert is raised through the topmost page on the navigation stack,
                        // since a cell is not a page.
                        App.Navigation.NavigationStack.LastOrDefault().LogWithAlert(ex, string.Format(Labels.Alert_GenericErrorBodyWithExceptionFormat, ex.Message));
                    }
                }
            };

            // Clearing first stops actions piling up when the same cell is rebound; the order they
            // are added sets the shown order Edit, View, Delete.
            ContextActions.Clear();
            ContextActions.Add(editAction);
            ContextActions.Add(viewAction);
            ContextActions.Add(deleteAction);

            this.View = layout;
        }
    }
}
