/*
 * Shows a searchable list of leads bound to a lazily created list view model. The constructor
 * shows a loading placeholder and subscribes to messaging center messages for added, deleted and
 * updated leads, forwarding each one to the view model. OnInitializing fetches the leads once and
 * then builds the real layout: a search bar, a separator, the list, an empty-state panel and a
 * busy overlay, whose visibility follows the view model's Leads and IsBusy. OnAppearing re-sorts
 * the leads and adds a toolbar button, and OnDisappearing removes it again. Dispose drops the
 * three subscriptions by the same page and message keys.
 */
using System;

using Xamarin.Forms;

using Mobile.Core.ViewModels;
using Mobile.Core.Resources;
using System.Collections.ObjectModel;
using Mobile.Core.Converters;
using System.Threading.Tasks;
using System.Linq;

namespace Mobile.Core.Views
{
	public class LeadListView : AuthenticatedContentPage, IDisposable
	{
		private bool _loaded = false;
		/// <summary>
		/// Set before the first await, so a second OnInitializing call returns early even while the
		/// first load is still running.
		/// </summary>
		private bool _initialized = false;
		private LeadListViewModel _viewModel;
		private LeadListViewModel ViewModel
		{
			// Created on first access, which the constructor's BindingContext assignment triggers,
			// so later reads get the same instance.
			get { return _viewModel ?? (_viewModel = new LeadListViewModel()); }
		}

		public LeadListView ()
		{
			Title = Labels.Leads;
			Padding = 0;
			BackgroundColor = Color.White;
			BindingContext = ViewModel;
            // Stays as the content until OnInitializingSuccessAsync replaces it with the full
            // layout.
            Content = new LoadingLayout();

			// Each handler logs and shows an alert instead of letting a failed list update escape
			// the messaging callback.
			MessagingCenter.Subscribe<LeadViewModel> (this, "LeadAdded", sender => 
			{
				try
				{
					App.Logger.Log("Message center LeadAdded message received");

					ViewModel.AddLead(sender);
				}
				catch (Exception ex)
				{
					this.LogWithAlert(ex, Labels.Error_LoadingListFailed);
				}
			});

			MessagingCenter.Subscribe<LeadViewModel> (this, "LeadDeleted", sender => 
			{
				try
				{
					App.Logger.Log("Message center LeadDeleted message received");

					ViewModel.RemoveLead(sender);
				}
				catch (Exception ex)
				{
					this.LogWithAlert(ex, "There was a problem refreshing leads, please reload this page");
				}
			});

		    MessagingCenter.Subscribe<LeadViewModel>(this, "LeadUpdated", sender =>
		    {
		        try
		        {
					App.Logger.Log("Message center LeadUpdated message received");

		            if (ViewModel != null)
		            {
		                ViewModel.UpdateLead(sender);
		            }
		        }
		        catch (Exception ex)
		        {
		            this.LogWithAlert(ex, "There was a problem refreshing leads, please reload this page");
		        }
		    });
		}

        /// <summary>
        /// Because this is async void, no caller can await it, so failures from the loading steps
        /// are caught and shown here.
        /// </summary>
        protected override async void OnInitializing()
        {
			base.OnInitializing();

            if (_initialized)
			{
                return;
            }

            try
			{
			    _initialized = true;

                await ViewModel.GetLeads();

                // The layout is built only after the leads are fetched; if GetLeads throws, the
                // loading placeholder stays and an alert is shown.
                await OnInitializingSuccessAsync();
			}
            catch(Exception exc)
            {
                this.LogWithAlert(exc, Labels.Error_LoadingListFailed);
            }
        }

        protected override async Task OnInitializingSuccessAsync()
        {
			var background = new RelativeLayout
			{
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.StartAndExpand
			};

			var searchBar = new SearchBar
			{
				Placeholder = Labels.SearchLeads,
				HorizontalOptions = LayoutOptions.FillAndExpand,

			};
			searchBar.SearchButtonPressed += searchBar_SearchButtonPressed;;
			searchBar.TextChanged += searchBar_TextChanged;
			// Visible only when Leads is an ObservableCollection<LeadViewModel> with at least one
			// item; a null value or an empty collection hides it.
			searchBar.SetBinding(IsVisibleProperty, new Binding
            {
                Path = "Leads",
                Converter = new ValueConverter<bool>(value => 
                {
                    if (value is ObservableCollection<LeadViewModel> && ((ObservableCollection<LeadViewModel>)value).Count > 0)
                    {
                        return true;
                    }
                    return false;
                }),
			});
			// Pinned to the top-left corner at the full width of the parent.
			background.Children.Add (
				searchBar,				
				xConstraint: Constraint.Constant(0),  
				yConstraint: Constraint.Constant(0),
				widthConstraint: Constraint.RelativeToParent((parent) => {return parent.Width;}));

			var separator = App.Controls.Separator();
			// Placed directly under the search bar.
			background.Children.Add (
				separator,				
				xConstraint: Constraint.RelativeToView(searchBar, (parent, sibling) => { return sibling.X; }),  
				yConstraint: Constraint.RelativeToView(searchBar, (parent, sibling) => { return sibling.Y + sibling.Height; }),
				widthConstraint: Constraint.RelativeToParent((parent) => {return parent.Width;}));

            // Shares the separator's top edge and fills the rest of the parent. For example, with
            // a parent 600 high and a 44-high search bar, it sits at y 44 with height 556.
            var listView = new ListView()
            {
                HasUnevenRows = true,
				ItemTemplate = new DataTemplate(typeof(LeadListItemCell)),
            };
            listView.SetBinding(ListView.ItemsSourceProperty, "Leads");
			// Ignores taps on null or non-lead items. The selection is cleared only after
			// ViewDetails succeeds; if it throws, the row stays selected.
			listView.ItemTapped += async (sender, e) =>
            {
				if (e.Item == null)
				{
					return;
				}
				var item = e.Item as LeadViewModel;

				if (item == null)
				{
					return;
				}

				try
				{
					await ViewModel.ViewDetails(item);
				    ((ListView)sender).SelectedItem = null;
				}
				catch (Exception exc)
				{
					this.LogWithAlert(exc, string.Format(Labels.Alert_GenericErrorBodyWithExceptionFormat, exc));
				} 
            };
			listView.SetBinding(IsVisibleProperty, new Binding
			{
				Path = "Leads",
				Converter = new ValueConverter<bool>(value => 
				{
					if (value is ObservableCollection<LeadViewModel> && ((ObservableCollection<LeadViewModel>)value).Count > 0)
					{
						return true;
					}
					return false;
				}),
			});
			background.Children.Add (
				listView,				
				xConstraint: Constraint.RelativeToView(searchBar, (parent, sibling) => { return sibling.X; }),  
				yConstraint: Constraint.RelativeToView(searchBar, (parent, sibling) => { return sibling.Y + sibling.Height; }),
				widthConstraint: Constraint.RelativeToParent((parent) => {return parent.Width;}),
				heightConstraint: Constraint.RelativeToView(searchBar, (parent, sibling) => { return parent.Height - sibling.Height; }));

			// Shown only when Leads is a collection with zero items, which is exactly when the
			// list and search bar are hidden.
			var emptyListLayout = new EmptyListLayout(Labels.NoLeadsFound, "emptylist_users.png");
            emptyListLayout.SetBinding(IsVisibleProperty, new Binding
			{
				Path = "Leads",
				Converter = new ValueConverter<bool>(value => 
				{
					if (value is ObservableCollection<LeadViewModel> && ((ObservableCollection<LeadViewModel>)value).Count == 0)
					{
						return true;
					}
					return false;
				}),
			});
			// Shifted up by the search bar height and made that much taller, so it covers the
			// search bar's area too. With the numbers above, that gives y 0 and height 600.
			background.Children.Add (
				emptyListLayout,				
				xConstraint: Constraint.RelativeToView(listView, (parent, sibling) => { return sibling.X; }),  
				yConstraint: Constraint.RelativeToView(listView, (parent, sibling) => { return sibling.Y - searchBar.Height; }),
				widthConstraint: Constraint.RelativeToView(listView, (parent, sibling) => { return sibling.Width; }),
				heightConstraint: Constraint.RelativeToView(listView, (parent, sibling) => { return sibling.Height + searchBar.Height; }));

            // Covers exactly the list's frame while IsBusy is true.
            var loadingLayout = new LoadingLayout();
			loadingLayout.SetBinding(IsVisibleProperty, "IsBusy");
			background.Children.Add (
				loadingLayout,				
				xConstraint: Constraint.RelativeToView(listView, (parent, sibling) => { return sibling.X; }),  
				yConstraint: Constraint.RelativeToView(listView, (parent, sibling) => { return sibling.Y; }),
				widthConstraint: Constraint.RelativeToView(listView, (parent, sibling) => { return sibling.Width; }),
				heightConstraint: Constraint.RelativeToView(listView, (parent, sibling) => { return sibling.Height; }));

			Content = background;
        }

		/// <summary>
		/// Both branches call ResetFilter, so clearing the text always resets the list whatever its
		/// old length was. Typing non-empty text does nothing here; filtering happens only on the
		/// search button.
		/// </summary>
		private void searchBar_TextChanged (object sender, TextChangedEventArgs textChangedEventArgs)
		{
			//if the text is empty, reset the list.
			if (textChangedEventArgs.NewTextValue == string.Empty)
			{
				if ((textChangedEventArgs.OldTextValue?.Length > 1))
				{
					ViewModel.ResetFilter ();

				}
				else
				{
					ViewModel.ResetFilter();
				}
			}
		}

		private void searchBar_SearchButtonPressed(object sender, EventArgs e)
		{
			var searchBar = (SearchBar)sender;
			// Null text is treated as empty, and the query is lower-cased before it is passed on.
			ViewModel.FilterLeads((searchBar.Text ?? string.Empty).ToLower());
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			// An empty collection keeps its instance; otherwise Leads is replaced by a new
			// collection ordered by FullName each time the page appears.
			if (ViewModel.Leads.Count > 0)
			{
				ViewModel.Leads = new ObservableCollection<LeadViewModel>(ViewModel.Leads.OrderBy(x => x.FullName));
			}

			// Added on every appearance and removed in OnDisappearing, so the toolbar does not
			// collect duplicate buttons.
			var addButton = new ToolbarItem()
			{
				Icon = "toolbar_add.png",
				Text = Labels.Add
			};
			addButton.Clicked += async (object sender, EventArgs e) => 
			{
				// Closes the master menu before the action sheet opens.
				App.MasterPage.IsPresented = false;

                var action = await DisplayActionSheet(Labels.AddLead, Labels.Cancel, null,
                    new [] {Labels.ImportFromContacts ,Labels.New}); 

				// Cancel or a dismissed sheet matches neither option, so nothing is pushed.
				if (action == Labels.ImportFromContacts)
				{
					// Passes the current leads as a set to the contact picker.
					await App.Navigation.PushAsync(new ContactListView(ViewModel.Leads.ToHashSet()));
				}
				else if (action == Labels.New)
				{
					await App.Navigation.PushAsync(new LeadEditView());
				}
			};
			ToolbarItems.Add(addButton);

		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			ToolbarItems.Clear();
		}

		public void Dispose()
		{
			MessagingCenter.Unsubscribe<LeadViewModel> (this, "LeadAdded");
			MessagingCenter.Unsubscribe<LeadViewModel> (this, "LeadDeleted");
			MessagingCenter.Unsubscribe<LeadViewModel> (this, "LeadUpdated");
		}
	}
}
