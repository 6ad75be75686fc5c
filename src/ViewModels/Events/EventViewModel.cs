/*
 * Holds one calendar event for display and editing, then writes it back through App.DataService as
 * an insert, update or delete. GetEvent loads an item and splits its start and end into a day plus
 * a time of day. ToCalendarItem joins StartDay with StartTime and EndDay with EndTime, so those
 * four properties, not StartDate and EndDate, decide what gets saved. Each setter raises a change
 * only when the value differs. The OnPropertyChanged override then nudges the other day or time so
 * the end stays after the start. After a successful save or delete the commands pop the page and
 * send "Refresh".
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Mobile.Core.Models;
using Mobile.Core.Resources;
using Mobile.Core.Views.Events;
using Xamarin.Forms;

namespace Mobile.Core.ViewModels.Events
{
	public class EventViewModel : ViewModel
	{
		private int _calendarItemID;
		private int? _customerId;
		private int? _calendarID;
		private string _title;
		private string _description;
		private int? _calendarItemTypeID;
		private DateTime _startDate;
		private DateTime _endDate;
		private int? _calendarItemStatusID;
		private int? _calendarItemRepeatTypeID;
		private string _location;
		private bool _allDay;
		private int? _calendarPrivacyTypeID;
		private bool? _isCorporate;
		private string _timeZoneOffset;
		private string _timeZoneID;
		public TimeSpan _startTime;
		public TimeSpan _endTime;
		private DateTime _startDay;
		private DateTime _endDay;
		private ICommand _deleteCommand;
		private ICommand _editCommand;
		private ICommand _doneCommand;

		public int CalendarItemID
		{
			get { return _calendarItemID; }
			set
			{
				if (_calendarItemID == value) return;

				_calendarItemID = value;
				OnPropertyChanged(nameof(CalendarItemID));
			}
		}

		public int? CustomerId
		{
			get { return _customerId; }
			set
			{
				if (_customerId == value) return;

				_customerId = value;
				OnPropertyChanged(nameof(CustomerId));
			}
		}

		public int? CalendarID
		{
			get { return _calendarID; }
			set
			{
				if (_calendarID == value) return;

				_calendarID = value;
				OnPropertyChanged(nameof(CalendarID));
			}
		}

		public string Title
		{
			get { return _title; }
			set
			{
				if (_title != value)
				{
					_title = value;
					OnPropertyChanged(nameof(Title));
				}
			}
		}

		public string Description
		{
			get { return _description; }
			set
			{
				if (_description != value)
				{
					_description = value;
					OnPropertyChanged(nameof(Description));
				}
			}
		}

		public int? CalendarItemTypeID
		{
			get { return _calendarItemTypeID; }
			set
			{
				if (_calendarItemTypeID == value) return;

				_calendarItemTypeID = value;
				OnPropertyChanged(nameof(CalendarItemTypeID));
			}
		}

		/// <summary>
		/// Set only by GetEvent from the loaded item and read to fill the day and time properties;
		/// changing it alone does not alter what ToCalendarItem saves.
		/// </summary>
		public DateTime StartDate
		{
			get { return _startDate; }
			set
			{
				if (_startDate == value) return;

				_startDate = value;
				OnPropertyChanged(nameof(StartDate));
			}
		}

		public DateTime EndDate
		{
			get { return _endDate; }
			set
			{
				if (_endDate == value) return;

				_endDate = value;
				OnPropertyChanged(nameof(EndDate));
			}
		}

		public int? CalendarItemStatusID
		{
			get { return _calendarItemStatusID; }
			set
			{
				if (_calendarItemStatusID == value) return;

				_calendarItemStatusID = value;
				OnPropertyChanged(nameof(CalendarItemStatusID));
			}
		}

		public int? CalendarItemRepeatTypeID
		{
			get { return _calendarItemRepeatTypeID; }
			set
			{
				if (_calendarItemRepeatTypeID == value) return;

				_calendarItemRepeatTypeID = value;
				OnPropertyChanged(nameof(CalendarItemRepeatTypeID));
			}
		}

		public string Location
		{
			get { return _location; }
			set
			{
				if (_location != value)
				{
					_location = value;
					OnPropertyChanged(nameof(Location));
				}
			}
		}

		/// <summary>
		/// When true, ToCalendarItem resets both StartTime and EndTime before building the item, so
		/// times entered on an all-day event are not kept.
		/// </summary>
		public bool AllDay
		{
			get { return _allDay; }
			set
			{
				if (_allDay != value)
				{
					_allDay = value;
					OnPropertyChanged(nameof(AllDay));
				}
			}
		}

		public int? CalendarPrivacyTypeID
		{
			get { return _calendarPrivacyTypeID; }
			set
			{
				if (_calendarPrivacyTypeID == value) return;

				_calendarPrivacyTypeID = value;
				OnPropertyChanged(nameof(CalendarPrivacyTypeID));
			}
		}

		public bool? IsCorporate
		{
			get { return _isCorporate; }
			set
			{
				if (_isCorporate == value) return;

				_isCorporate = value;
				OnPropertyChanged(nameof(IsCorporate));
			}
		}

		public string TimeZoneOffset
		{
			get { return _timeZoneOffset; }
			set
			{
				if (string.Equals(_timeZoneOffset, value, StringComparison.Ordinal)) return;

				_timeZoneOffset = value;
				OnPropertyChanged(nameof(TimeZoneOffset));
			}
		}

		public string TimeZoneID
		{
			get { return _timeZoneID; }
			set
			{
				if (string.Equals(_timeZoneID, value, StringComparison.Ordinal)) return;

				_timeZoneID = value;
				OnPropertyChanged(nameof(TimeZoneID));
			}
		}

		public TimeSpan StartTime
		{
			get { return _startTime; }
			set
			{
				if (_startTime != value)
				{
					_startTime = value;
					OnPropertyChanged(nameof(StartTime));
				}
			}
		}

		public TimeSpan EndTime
		{
			get { return _endTime; }
			set
			{
				if (_endTime != value)
				{
					_endTime = value;
					OnPropertyChanged(nameof(EndTime));
				}
			}
		}

		/// <summary>
		/// Only the date part is used; ToCalendarItem adds StartTime to it. Moving it past EndDay
		/// drags EndDay along in OnPropertyChanged.
		/// </summary>
		public DateTime StartDay
		{
			get { return _startDay; }
			set
			{
				if (_startDay != value)
				{
					_startDay = value;
					OnPropertyChanged(nameof(StartDay));
				}
			}
		}

		public DateTime EndDay
		{
			get { return _endDay; }
			set
			{
				if (_endDay != value)
				{
					_endDay = value;
					OnPropertyChanged(nameof(EndDay));
				}
			}
		}

		/// <summary>
		/// Lazily created once; the command parameter is ignored and the confirmation uses Page.
		/// Declining the alert returns before anything is logged or deleted.
		/// </summary>
		public ICommand DeleteCommand => _deleteCommand ?? (_deleteCommand =
			new Command(async view =>
			{
				var delete = await Page.DisplayAlert(Labels.Confirmation, Labels.DeleteEventConfirm, Labels.Yes, Labels.No);
				if (!delete) return;

				App.Logger.Log("EventDetail delete confirmed");

				try
				{
					// ToCalendarItem also writes to this view model (all-day times, a default
					// repeat type), so properties can change even when the delete then fails.
					var calendarEvent = ToCalendarItem(this);

					await App.DataService.DeleteEventAsync(calendarEvent);
					// On iOS one extra page is popped before the page that every platform pops.
					if (Device.OS == TargetPlatform.iOS)
						await App.Navigation.PopAsync(false);

					await App.Navigation.PopAsync(false);

					// Sent only after the delete and both pops succeed; an exception skips it and
					// shows the delete error alert.
					MessagingCenter.Send(this, "Refresh");
				}
				catch (Exception e)
				{
					Page.LogWithAlert(e, Labels.Error_CalendarItemDelete);
				}
			}));

		public ICommand EditCommand => _editCommand ?? (_editCommand =
			new Command<EventDetailView>(async view =>
			{
				// The edit page gets this same instance, so its edits and DoneCommand act on the
				// object this detail page shows.
				await App.Navigation.PushAsync(new EventEditView(this));
			}));

		public ICommand DoneCommand => _doneCommand ?? (_doneCommand =
			new Command<EventEditView>(async view =>
			{
				// The time-order check runs first, so only one alert is shown. It applies to an end
				// day before the start day, and to equal days with the end time before the start
				// time. A title that is only whitespace passes.
				if (EndDay < StartDay || StartDay == EndDay && EndTime < StartTime)
					await view.DisplayAlert(Labels.Error, Labels.Error_EventStartDate, Labels.OK);
				else if (string.IsNullOrEmpty(Title))
					await view.DisplayAlert(Labels.Error, Labels.Error_EventTitle, Labels.OK);
				else
				{
					// If SaveAsync throws, the page is not popped and no refresh is sent; the user
					// stays on the edit page with an error alert.
					try
					{
						await SaveAsync();
						await App.Navigation.PopAsync(false);

						App.Logger.Log($"EventID {CalendarItemID} updated");
						MessagingCenter.Send(this, "Refresh");
					}
					catch (Exception e)
					{
						view.LogWithAlert(e, Labels.Error_CalendarItemSave);
					}
				}
			}));

		/// <summary>
		/// IsBusy is cleared in finally even when the service call throws; the exception still
		/// reaches the caller. A null item leaves every property unchanged.
		/// </summary>
		internal async Task GetEvent(int eventId)
		{
			IsBusy = true;
			try
			{
				var calendarItem = await App.DataService.GetCalendarItemAsync(eventId);
				if (calendarItem != null)
				{
					CalendarItemID = calendarItem.CalendarItemID;
					CustomerId = calendarItem.CustomerID;
					CalendarID = calendarItem.CalendarID;
					Title = calendarItem.Title;
					// Null or empty text becomes string.Empty, so later code never sees null here;
					// other text has its HTML tags stripped.
					Description = string.IsNullOrEmpty(calendarItem.Description) ? string.Empty : calendarItem.Description.StripHtmlTags();
					CalendarItemTypeID = calendarItem.CalendarItemTypeID;
					// A missing start, end or all-day flag keeps the current value rather than
					// clearing it.
					if (calendarItem.StartDate.HasValue)
						StartDate = calendarItem.StartDate.Value;
					if (calendarItem.EndDate.HasValue)
						EndDate = calendarItem.EndDate.Value;
					CalendarItemStatusID = calendarItem.CalendarItemStatusID;
					CalendarItemRepeatTypeID = calendarItem.CalendarItemRepeatTypeID;
					Location = string.IsNullOrEmpty(calendarItem.Location) ? string.Empty : calendarItem.Location.StripHtmlTags();
					if (calendarItem.AllDay.HasValue)
						AllDay = calendarItem.AllDay.Value;
					CalendarPrivacyTypeID = calendarItem.CalendarPrivacyTypeID;
					IsCorporate = calendarItem.IsCorporate;
					TimeZoneOffset = calendarItem.TimeZoneOffset;
					TimeZoneID = calendarItem.TimeZoneID;

					// These run last because they come from StartDate and EndDate. The days go first,
					// so the time rules in OnPropertyChanged compare against this event's days.
					StartDay = StartDate.Date;
					EndDay = EndDate.Date;

					// Example: 22:00 on day 1 to 01:00 on day 2. StartTime 22:00 exceeds EndTime,
					// but StartDay is before EndDay, so no rule fires; EndTime 01:00 then passes
					// for the same reason.
					StartTime = StartDate.TimeOfDay;
					EndTime = EndDate.TimeOfDay;
				}
			}
			finally
			{
				IsBusy = false;
			}
		}

		/// <summary>
		/// A positive CalendarItemID means an existing item to update; zero or below inserts one
		/// owned by App.Identity.CustomerID. A null result from the service keeps the local item.
		/// Exceptions pass to the caller, as DoneCommand expects.
		/// </summary>
		public async Task SaveAsync()
		{
			var calendarEvent = ToCalendarItem(this);
			if (calendarEvent.CalendarItemID > 0)
			{
				calendarEvent = await App.DataService.UpdateCalendarItemAsync(calendarEvent) ?? calendarEvent;
			}
			else
			{
				calendarEvent.CustomerID = App.Identity.CustomerID;
				calendarEvent = await App.DataService.InsertCalendarEventAsync(calendarEvent) ?? calendarEvent;
			}
			// The ID and owner are copied back from the saved item the service returns, so a later
			// save updates the inserted item instead of inserting it again.
			CalendarItemID = calendarEvent.CalendarItemID;
			CustomerId = calendarEvent.CustomerID;
		}

		/// <summary>
		/// Works on the view model passed in, not necessarily this one, and changes it: all-day
		/// times are reset and a missing repeat type becomes 1. These writes raise change
		/// notifications and can trigger the time rules.
		/// </summary>
		public CalendarItem ToCalendarItem(EventViewModel eventViewModel)
		{
			if (eventViewModel.AllDay)
			{
				eventViewModel.StartTime = DateTime.Now.BeginningOfDay().TimeOfDay;
				eventViewModel.EndTime = DateTime.Now.BeginningOfDay().TimeOfDay;
			}

			if (!eventViewModel.CalendarItemRepeatTypeID.HasValue)
				eventViewModel.CalendarItemRepeatTypeID = 1;

			return new CalendarItem
			{
				CalendarItemID = eventViewModel.CalendarItemID,
				CustomerID = eventViewModel.CustomerId,
				CalendarID = eventViewModel.CalendarID,
				Title = eventViewModel.Title,
				Description = eventViewModel.Description,
				CalendarItemTypeID = eventViewModel.CalendarItemTypeID,
				StartDate = eventViewModel.StartDay.Add(eventViewModel.StartTime),
				EndDate = eventViewModel.EndDay.Add(eventViewModel.EndTime),
				CalendarItemStatusID = eventViewModel.CalendarItemStatusID,
				CalendarItemRepeatTypeID = eventViewModel.CalendarItemRepeatTypeID,
				Location = eventViewModel.Location,
				AllDay = eventViewModel.AllDay,
				CalendarPrivacyTypeID = eventViewModel.CalendarPrivacyTypeID,
				IsCorporate = eventViewModel.IsCorporate,
				TimeZoneOffset = eventViewModel.TimeZoneOffset,
				TimeZoneID = eventViewModel.TimeZoneID
			};
		}

		/// <summary>
		/// The base call runs first so each change is announced before any adjustment. Adjustments
		/// go through setters, which re-enter this method once more.
		/// </summary>
		protected override void OnPropertyChanged(string propertyName = null)
		{
			base.OnPropertyChanged(propertyName);
			switch (propertyName)
			{
				// No case handles EndDay, so the change this makes does not cascade. An end day
				// moved before the start day is left for DoneCommand to reject.
				case nameof(StartDay) when StartDay > EndDay:
					EndDay = StartDay;
					return;

				case nameof(StartTime):
					// Example: StartTime set to 10:00 while EndTime is 09:30 on the same day gives
					// EndTime 11:00. A start of 23:30 gives 24:00 instead of 00:30. Re-entry for
					// EndTime finds it no earlier than StartTime, so the adjustment stops there.
					if (StartTime > EndTime && StartDay >= EndDay)
						EndTime = StartTime.TotalHours > 23 ? TimeSpan.FromHours(24) : StartTime + TimeSpan.FromHours(1);
					break;

				case nameof(EndTime):
					// Mirror of the start rule: EndTime set to 08:00 under a 09:00 start on the
					// same day gives StartTime 07:00. An end of 00:30 clamps the start to 00:00
					// rather than going negative.
					if (EndTime < StartTime && EndDay <= StartDay)
						StartTime = EndTime.TotalHours < 1 ? TimeSpan.Zero : EndTime - TimeSpan.FromHours(1);
					break;
			}
		}
	}
}
