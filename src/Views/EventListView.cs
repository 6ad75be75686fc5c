/*
 * Shows a month-by-month list of calendar events: a bar with previous and next arrows plus month
 * and year pickers, a separator, then either a scrolling list of days or an empty-list
 * placeholder. The page starts on a loading placeholder. OnInitializing, a MessagingCenter
 * "Refresh" message from an EventViewModel, and the view model's Refresh event each fetch events
 * through GetEventsAsync and then rebuild the whole Content through OnInitializingSuccessAsync.
 * That rebuild keeps only the days of the view model's Events that fall in the selected month,
 * turns each into a date column plus colored event frames, and clears the view model's IsBusy
 * flag, to which the arrows and pickers bind their enabled state.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Mobile.Core.ViewModels;
using Mobile.Core.ViewModels.Events;
using Mobile.Core.Resources;
using Xamarin.Forms;
using Mobile.Core.Gestures;
using Mobile.Core.Models;
using Mobile.Core.Controls;

namespace Mobile.Core.Views
{
    /// <summary>
    /// The view model's Events, SelectedYear, SelectedMonth, IsBusy and month-availability flags
    /// drive everything this page draws.
    /// </summary>
    public class EventListView : AuthenticatedContentPage<EventListViewModel>
	{
        public EventListView()
		{
			Title = Labels.Events;
			BackgroundColor = Color.White;
			// Placeholder shown until a successful load replaces Content in
			// OnInitializingSuccessAsync; if the first load fails it stays on screen.
			Content = new LoadingLayout();

			// Passing null as the source filter means a "Refresh" message from any EventViewModel
			// triggers a reload, not only one tied to this page.
			MessagingCenter.Subscribe<EventViewModel>(this, "Refresh", async sender => 
			{
				try
				{
					// Both busy flags go up before fetching; the view model's flag is cleared
					// inside OnInitializingSuccessAsync and the page's flag right after it
					// returns.
					IsBusy = true;
					ViewModel.IsBusy = true;

                    App.Logger.Log("Message center Refresh message received");
					await ViewModel.GetEventsAsync();
                    await OnInitializingSuccessAsync();
					IsBusy = false;
				}
				catch (Exception ex) { IsBusy = false; this.LogWithAlert(ex, Labels.Error_LoadingListFailed); } 
			}, null);

            // Second refresh path with the same steps as the MessagingCenter handler above; see
            // ViewModel_Refresh.
            ViewModel.Refresh += ViewModel_Refresh;
		}

        /// <summary>
        /// Declared async void, so exceptions must be caught here because no caller can observe
        /// them.
        /// </summary>
        protected async override void OnInitializing()
        {
            base.OnInitializing();

            try
            {
                await ViewModel.GetEventsAsync();
                await OnInitializingSuccessAsync();
			}
            catch (Exception ex) { this.LogWithAlert(ex, "Unable to load your Events, please try again"); }
        }

        /// <summary>
        /// Builds fresh controls on every call and swaps them into Content at the end, so calling
        /// it again after new data fully replaces the previous list and date bar.
        /// </summary>
        protected async override Task OnInitializingSuccessAsync()
        {
            var layout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
            };

            var eventScrollArea = new ScrollView
            {
                Padding = new Thickness(0, App.Layouts.Margin / 2)
            };

            var eventContentArea = new StackLayout
            {
                Orientation = StackOrientation.Vertical
            };

            var emptyListLayout = new EmptyListLayout(Labels.NoEventsFound, "emptylist_events.png")
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            var calendarEventsView = new List<View>();

            // A failure while building rows is alerted but the page is still assembled from
            // whatever PopulateCalendarEvents produced before it failed.
            try
            {
                await PopulateCalendarEvents(calendarEventsView, eventContentArea);
            }
            catch (Exception ex) { this.LogWithAlert(ex, Labels.Error_LoadingListFailed); }

            eventScrollArea.Content = eventContentArea;

            // Clearing this re-enables the arrows and pickers, whose IsEnabled is bound to the
            // inverse of IsBusy.
            ViewModel.IsBusy = false;

            // Add our Date Options View (Next, Previous Month)
            layout.Children.Add(DateOptionsBar());

            // Add a visual separator between the date picker options and our list items
            layout.Children.Add(App.Controls.Separator());

            // Add the appropriate views to our stack layout
            if (calendarEventsView.Count > 0)
            {
                // The choice depends on the count of day rows for the selected month, not on the
                // total in ViewModel.Events: a month with no matching days shows the placeholder
                // even if other months have events.
                emptyListLayout.IsVisible = false;
                layout.Children.Add(eventScrollArea);
            }
            else
            {
                layout.Children.Add(emptyListLayout);
                emptyListLayout.IsVisible = true;
            }

            Content = layout;

        }

        /// <summary>
        /// Fills calendarEvents with one ListItemLayout per day in the selected month, then copies
        /// them into eventContentArea with a ListItemSeparator between neighbours, so three days
        /// give day, separator, day, separator, day.
        /// </summary>
        private async Task PopulateCalendarEvents(List<View> calendarEvents, StackLayout eventContentArea)
        {
            foreach (var day in ViewModel.Events)
            {
                // SelectedMonth values 1 to 12 from MonthPicker go straight into the DateTime
                // constructor; a day is kept if it lies between the first of that month and the
                // value EndOfMonth returns, both ends inclusive.
                var selectedDate = new DateTime(ViewModel.SelectedYear, ViewModel.SelectedMonth, 1);
                if (day.Day >= selectedDate && day.Day <= selectedDate.EndOfMonth())
                {
                    var item = new ListItemLayout
                    {
                        PrimaryContent = new List<View>(),
                        PrimaryIcon = DateDisplay(day.Day)
                    };

                    // A spacer goes before every event except the first, so a day with three
                    // events holds event, spacer, event, spacer, event.
                    for (var i = 0; i < day.Events.Count; i++)
                    {
                        var calendarItem = day.Events[i];
                        if (i > 0)
                        {
                            item.PrimaryContent.Add(App.Controls.HorizontalSpacer());
                        }

                        item.PrimaryContent.Add(Event(calendarItem));
                    }

                    calendarEvents.Add(item);
                }
            }

            for (var i = 0; i < calendarEvents.Count; i++)
            {
                var view = calendarEvents[i];
                if (i > 0)
                {
                    eventContentArea.Children.Add(App.Controls.ListItemSeparator());
                }
                eventContentArea.Children.Add(view);
            }
        }

        /// <summary>
        /// Lays out the previous arrow, its spacer, the month picker, the year picker, the next
        /// arrow and its spacer in one row. Each arrow and its 40-wide BoxView have opposite
        /// visibility bindings, so when an arrow is hidden the spacer fills the same width and the
        /// pickers do not shift.
        /// </summary>
        public Layout<View> DateOptionsBar()
        {
            var layout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Horizontal,
                Padding = App.Layouts.Margin,
                Spacing = App.Layouts.Margin / 2
            };

            var previousMonthButton = new Image
            {
                Source = "icon_navigate_before.png",
                WidthRequest = 40,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                GestureRecognizers = 
                {
                    GestureRecognizerFactory.AnimatedTapAsync(async view => 
                    {
                        // The tap callback is async, so errors from the month change are caught
                        // and alerted here where nothing else would observe them.
                        try
                        {
                            App.Logger.Log("Previous month clicked");
                            await ViewModel.GotoPreviousMonth();
                        }
                        catch (Exception ex) { this.LogWithAlert(ex, Labels.Error_LoadingListFailed); } 
                    }),
                },
            };
            // These path bindings resolve against the binding context the image inherits from the
            // page.
            previousMonthButton.SetBinding(Image.IsVisibleProperty, "IsPreviousMonthAvailable");
            previousMonthButton.SetBinding(Image.IsEnabledProperty, new Binding { Path = "IsBusy", Converter = new Mobile.Core.Converters.InvertedBooleanConverter() });
            layout.Children.Add(previousMonthButton);

            var invisibleSpacerPrev = new BoxView
            {
                WidthRequest = 40,
            };
            invisibleSpacerPrev.SetBinding(BoxView.IsVisibleProperty, new Binding { Path = "IsPreviousMonthAvailable", Converter = new Mobile.Core.Converters.InvertedBooleanConverter() });
            layout.Children.Add(invisibleSpacerPrev);

            layout.Children.Add(MonthPicker());

            layout.Children.Add(YearPicker());

            var nextMonthButton = new Image
            {
                Source = "icon_navigate_next.png",
                WidthRequest = 40,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                GestureRecognizers = 
                {
                    GestureRecognizerFactory.AnimatedTapAsync(async view => 
                    {
                        try
                        {
                            App.Logger.Log("Next month clicked");
                            await ViewModel.GotoNextMonth();
                        }
                        catch (Exception ex) { this.LogWithAlert(ex, Labels.Error_LoadingListFailed); } 
                    }),
                },
            };
			nextMonthButton.SetBinding(Image.IsVisibleProperty, "IsNextMonthAvailable");
            nextMonthButton.SetBinding(Image.IsEnabledProperty, new Binding { Path = "IsBusy", Converter = new Mobile.Core.Converters.InvertedBooleanConverter() });
            layout.Children.Add(nextMonthButton);

            var invisibleSpacerNext = new BoxView
            {
                WidthRequest = 40,
            };
            invisibleSpacerNext.SetBinding(BoxView.IsVisibleProperty, new Binding { Path = "IsNextMonthAvailable", Converter = new Mobile.Core.Converters.InvertedBooleanConverter() });
            layout.Children.Add(invisibleSpacerNext);

            return layout;
        }

        /// <summary>
        /// Offers exactly three years, the one before, the current one and the one after, read from
        /// the device clock each time the bar is built. SelectedYear is bound two-way, so picking a
        /// year writes it back to the bound context.
        /// </summary>
        static View YearPicker()
        {
            var yearPicker = new ListPicker
            {
                WidthRequest = 80,
            };
            yearPicker.SetBinding(ListPicker.SelectedValueProperty, new Binding("SelectedYear", BindingMode.TwoWay));
            yearPicker.SetBinding(ListPicker.IsEnabledProperty, new Binding { Path = "IsBusy", Converter = new Mobile.Core.Converters.InvertedBooleanConverter() });

            var currentYear = DateTime.Now.Year;
            var items = new List<ListPickerItem>();
            items.Add(new ListPickerItem(currentYear - 1, (currentYear - 1).ToString()));
            items.Add(new ListPickerItem(currentYear, currentYear.ToString()));
            items.Add(new ListPickerItem(currentYear + 1, (currentYear + 1).ToString()));
            yearPicker.ItemsSource = items;

            return yearPicker;
        }

        static View MonthPicker()
        {
            var monthPicker = new ListPicker
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            monthPicker.SetBinding(ListPicker.SelectedValueProperty, new Binding("SelectedMonth", BindingMode.TwoWay));
            monthPicker.SetBinding(ListPicker.IsEnabledProperty, new Binding { Path = "IsBusy", Converter = new Mobile.Core.Converters.InvertedBooleanConverter() });

            // Values are month numbers 1 to 12 matching DateTime month numbering, while the shown
            // text comes from localized Labels.
            var months = new List<ListPickerItem>
            {
                new ListPickerItem(1, Labels.January),
                new ListPickerItem(2, Labels.February),
                new ListPickerItem(3, Labels.March),
                new ListPickerItem(4, Labels.April),
                new ListPickerItem(5, Labels.May),
                new ListPickerItem(6, Labels.June),
                new ListPickerItem(7, Labels.July),
                new ListPickerItem(8, Labels.August),
                new ListPickerItem(9, Labels.September),
                new ListPickerItem(10, Labels.October),
                new ListPickerItem(11, Labels.November),
                new ListPickerItem(12, Labels.December),
            };

            monthPicker.ItemsSource = months;

            return monthPicker;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The button is added on every appearance and removed in OnDisappearing, so returning
            // to the page never leaves two Add buttons.
            var addButton = new ToolbarItem
            {
                Icon = new FileImageSource { File = "toolbar_add.png" },
                Text = Labels.Add
            };

            addButton.Clicked += async (object sender, EventArgs e) => 
            {
                App.MasterPage.IsPresented = false;
                await App.Navigation.PushAsync(new Events.EventEditView());
            };

            ToolbarItems.Add(addButton);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ToolbarItems.Clear();
        }

        /// <summary>
        /// Builds a 40-wide column: the day number at the origin and the abbreviated weekday placed
        /// directly below it by reading the number label's X, Y and Height. Weekday text follows
        /// the current culture's "ddd" pattern, uppercased invariantly.
        /// </summary>
        Layout<View> DateDisplay(DateTime date)
        {
            var layout = new RelativeLayout();

            var day = new NumberLabel
            {
                Text = date.Day.ToString(),
                FontSize = 36,
                TextColor = App.Colors.Text,
                HorizontalTextAlignment = TextAlignment.Center,
            };
            layout.Children.Add(day, 
                                Constraint.Constant(0),
                                Constraint.Constant(0),
                                Constraint.Constant(40),
                                null);

            var weekDay = App.Controls.TertiaryContentLabel(date.ToString("ddd").ToUpperInvariant());
            weekDay.FontSize = 12;
            weekDay.HorizontalTextAlignment = TextAlignment.Center;
            layout.Children.Add(weekDay,
                                Constraint.RelativeToView(day, (parent, sibling) => sibling.X),
                                Constraint.RelativeToView(day, (parent, sibling) => sibling.Y + sibling.Height),
                                Constraint.Constant(40),
                                null);

            return layout;
        }

        /// <summary>
        /// Colors the frame by who owns the event: the signed-in customer first, then the
        /// configured corporate customer, otherwise any other customer. The first match wins, so if
        /// the signed-in customer is also the corporate one, the first color is used.
        /// </summary>
        View Event(CalendarItem item)
        {
            var eventArea = new Frame
            {
                Padding = App.Layouts.Margin / 4,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HasShadow = false,
            };

			// Rule 1: my event
			if (App.Identity.CustomerID == item.CustomerID)
			{
				eventArea.BackgroundColor = Color.FromHex("ff8c00");
			}
			// Rule 2: a corporate event
			else if (App.SolneniaApiConfiguration.CorporateCustomerId == item.CustomerID)
			{
				eventArea.BackgroundColor = Color.FromHex("0099ff");
			}
			// Rule 3: another distributor's event
			else if (App.SolneniaApiConfiguration.CorporateCustomerId != item.CustomerID && App.Identity.CustomerID != item.CustomerID)
			{
				eventArea.BackgroundColor = Color.FromHex("58b058");
			}

            eventArea.Content = new Label
            {
				Text = item.Title,
				TextColor = Color.White
			};

            var eventTapGesture = new TapGestureRecognizer();
            eventTapGesture.SetBinding(TapGestureRecognizer.CommandProperty, "TapCommand");
            // With a Source and no Path, the binding yields the CalendarItemID itself as the
            // parameter passed to TapCommand, which is looked up on the frame's inherited binding
            // context.
            eventTapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding { Source = item.CalendarItemID });
            eventArea.GestureRecognizers.Add(eventTapGesture);

            return eventArea;
        }

        /// <summary>
        /// Runs when the view model raises Refresh, with the same steps as the MessagingCenter
        /// handler in the constructor; async void, so failures are caught and alerted here.
        /// </summary>
        async void ViewModel_Refresh (object sender, EventArgs e)
        {
            try
            {
                IsBusy = true;
                ViewModel.IsBusy = true;

                App.Logger.Log("Message center Refresh message received");
                await ViewModel.GetEventsAsync();
                await OnInitializingSuccessAsync();
                IsBusy = false;
            }
            catch (Exception ex) { IsBusy = false; this.LogWithAlert(ex, Labels.Error_LoadingListFailed); } 
        }
    }
}
