/*
 * Shows one calendar event read-only and, when the event belongs to the signed-in customer, offers
 * edit and delete in the toolbar. The constructor unboxes the event ID, shows a loading
 * placeholder and binds the page title to the view model. Each time the authenticated page
 * appears, the event is fetched and the content is rebuilt as description, time, location and
 * repeat rows with dividers between them. Toolbar items are added on every appearance and cleared
 * on every disappearance, so they do not pile up.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Mobile.Core.Controls;
using Mobile.Core.ViewModels.Events;
using Mobile.Core.Resources;
using Mobile.Core.Models;

namespace Mobile.Core.Views.Events
{
    class EventDetailView : AuthenticatedContentPage
    {
        /// <summary>
        /// ID handed to GetEvent on each appearance; it is fixed for the page's lifetime.
        /// </summary>
        private readonly int _calendarItemId;

        private EventViewModel _viewModel;

        /// <summary>
        /// Creates the view model on first access, so the constructor and every row builder share
        /// one instance.
        /// </summary>
        private EventViewModel ViewModel
        {
            get { return _viewModel ?? (_viewModel = new EventViewModel()); }
        }

        /// <summary>
        /// Indexed by repeat type ID minus one, so ID 1 maps to the never label and ID 6 to yearly;
        /// the order must match those IDs.
        /// </summary>
        private string[] RepeatTypes = new string[] { Labels.RepeatNever, Labels.RepeatDaily, Labels.RepeatWeekly, 
                                                      Labels.RepeatBiweekly, Labels.RepeatMonthly, Labels.RepeatYearly };

        public EventDetailView(object data)
        {
            // The navigation argument must be a boxed int; any other type throws
            // InvalidCastException here.
            _calendarItemId = (int)data;
            
            ViewModel.IsBusy = true;
            BindingContext = ViewModel;

            ViewModel.Page = this;

            this.SetBinding(TitleProperty, "Title");

            // Placeholder shown until OnAuthenticatedAppearing replaces Content with the built
            // rows.
            Content = new LoadingLayout();
        }

        protected override async void OnAuthenticatedAppearing()
        {
            base.OnAuthenticatedAppearing();

            App.Logger.Log("EventDetail Loading");

            try
            {
                await ViewModel.GetEvent(_calendarItemId);
            }
            catch (Exception ex)
            {
                // On failure the error is logged and shown, and the page is still built from
                // whatever values the view model holds.
                ex.LogWithAlert(this, Labels.Error_LoadingListFailed);
            }


            var scrollview = new ScrollView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                IsClippedToBounds = true
            };

            var stackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Orientation = StackOrientation.Vertical,
                BackgroundColor = Color.White,
                Spacing = 0
            };

            var rows = new List<View>
            {
                Description(),
                When(),
                Where(),
                RepeatTypeLayout()
            };

            for (int i = 0; i < rows.Count; i++)
            {
                var view = rows[i];

                // Separators go between rows only, so four rows produce three separators.
                if (i > 0)
                {
                    stackLayout.Children.Add(App.Controls.ListItemSeparator());
                }

                stackLayout.Children.Add(view);
            }

            scrollview.Content = stackLayout;

            Content = scrollview;

            // Edit controls appear only when the event's owner matches the signed-in customer. iOS
            // gets a plain text Edit item wired through OnEditItem; other platforms get an icon
            // Edit item plus a secondary, destructive Delete item.
            if (Device.OS == TargetPlatform.iOS && ViewModel.CustomerId == App.Identity.CustomerID)
            {
                var btnEdit = new ToolbarItem
                {
                    Text = Labels.Edit
                };
                btnEdit.Clicked += OnEditItem;

                ToolbarItems.Add(btnEdit);
            }
            else if (ViewModel.CustomerId == App.Identity.CustomerID)
            {

                // Passes the page as the command parameter, unlike the iOS path, which executes
                // the command with null.
                ToolbarItem btnEdit = new ToolbarItem
                {
                    Text = Labels.Edit,
                    Icon = "toolbar_edit.png",
                    Order = ToolbarItemOrder.Primary,
                    CommandParameter = this,
                    Command = ViewModel.EditCommand
                };

                ToolbarItem btnDelete = new ToolbarItem
                {
                    Text = Labels.Delete,
                    IsDestructive = true,
                    Order = ToolbarItemOrder.Secondary,
                    Command = ViewModel.DeleteCommand
                };

                ToolbarItems.Add(btnEdit);
                ToolbarItems.Add(btnDelete);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Removes the items added in OnAuthenticatedAppearing; without this, each return to
            // the page would add another set.
            ToolbarItems.Clear();

        }
        protected ListItemLayout Where()
        {
            var result = new ListItemLayout();

            var titleLabel = new Label();

            // A null or empty location shows a muted italic placeholder at one point above micro
            // size instead of blank text.
            if (!string.IsNullOrEmpty(ViewModel.Location))
            {
                titleLabel.Text = ViewModel.Location;
            }
            else
            {
                titleLabel.FontAttributes = FontAttributes.Italic;
                titleLabel.FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)) + 1;
                titleLabel.TextColor = App.Colors.Muted;
                titleLabel.Text = Labels.Empty;
            }

            result.PrimaryContent = new List<View> {titleLabel};
            result.PrimaryIcon = new Image {Source = "icon_mapmarker.png"};
            result.PrimaryIconSize = IconSize.Half;

            return result;
        }

        protected ListItemLayout Description()
        {
            var result = new ListItemLayout();

            var titleLabel = new Label();

            // Same placeholder rule as Where, applied to the description.
            if (!string.IsNullOrEmpty(ViewModel.Description))
            {
                titleLabel.Text = ViewModel.Description;
            }
            else
            {
                titleLabel.FontAttributes = FontAttributes.Italic;
                titleLabel.FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)) + 1;
                titleLabel.TextColor = App.Colors.Muted;
                titleLabel.Text = Labels.Empty;
            }

            result.PrimaryContent = new List<View>();
            result.PrimaryIcon = new Image {Source = "icon_text.png"};
            result.PrimaryIconSize = IconSize.Half;
            result.PrimaryContent.Add(titleLabel);

            return result;
        }

        protected ListItemLayout When()
        {
            // "h:mm tt" gives 12-hour times such as 9:05 PM, and "D" gives the culture's long date
            // pattern.
            var startTime = ViewModel.StartDate.ToString("h:mm tt");
            var endTime = ViewModel.EndDate.ToString("h:mm tt");

            var startDate = ViewModel.StartDate.ToString("D");
            var endDate = ViewModel.EndDate.ToString("D");

            var labelTime = new Label { FontSize = App.Fonts.Small.FontSize};

            
            var result = new ListItemLayout
            {
                PrimaryContent = new List<View>(),
                PrimaryIcon = new Image {Source = "icon_clock.png"},
                PrimaryIconSize = IconSize.Half
            };


            if (!ViewModel.AllDay)
            {
                // Comparing the formatted long dates tests for the same calendar day and ignores
                // time. For example, 9:00 AM to 10:30 AM on one day gives "<date> 9:00 AM  -
                // 10:30 AM", while an event ending on a later day repeats the end date before the
                // end time.
                if (startDate == endDate)
                {
                    labelTime.Text = (startDate) + " " + startTime + "  -  " + endTime;
                    result.PrimaryContent.Add(labelTime);

                    return result;
                }

                labelTime.Text = (startDate) + " " + startTime + "  -  " + endDate + " " + endTime;
                result.PrimaryContent.Add(labelTime);
                return result;
            }


            // all day event
            if (startDate == endDate)
            {
                // All-day events drop the times; Labels.AllDay is joined directly to the date, so
                // any separator must be part of that label.
                labelTime.Text = Labels.AllDay + startDate;
                result.PrimaryContent.Add(labelTime);
                return result;
            }

            labelTime.Text = Labels.AllDay + startDate + " - " + endDate;
            result.PrimaryContent.Add(labelTime);
            return result;

        }




        protected ListItemLayout RepeatTypeLayout()
        {
            // A missing repeat type is written back into the view model as 1, the first entry
            // (never).
            if( ViewModel.CalendarItemRepeatTypeID == null )
                ViewModel.CalendarItemRepeatTypeID = 1;

            var result = new ListItemLayout
            {
                PrimaryContent = new List<View>()
                };

            result.PrimaryIcon = new Image { Source = "icon_eventrepeat.png" };
            result.PrimaryIconSize = IconSize.Half;

                // IDs are 1-based and must lie in 1 to 6; for example, ID 3 reads RepeatTypes[2],
                // the weekly label.
                var label = new Label { Text = RepeatTypes[ViewModel.CalendarItemRepeatTypeID.Value-1] };

            result.PrimaryContent.Add(label);

            return result;
        }

        private async void OnEditItem(object sender, EventArgs e)
        {
            // Runs the same edit command as the non-iOS toolbar item, but with a null parameter.
            ViewModel.EditCommand.Execute(null);
        }    
    }
}
