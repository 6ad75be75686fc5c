/*
 * Shows and edits the signed-in user's profile. The constructor binds a lazily created
 * ManageProfileViewModel and shows a LoadingLayout, and each authenticated appearance registers
 * the Done toolbar item, awaits GetProfile and rebuilds the form. The form holds an avatar for
 * App.Identity.CustomerID and entries bound by name to the view model's FirstName, LastName,
 * Company, Email and Phone. Disappearing clears the toolbar, so the Done button is recreated on
 * every appearance. A failed load keeps the current content and shows a loading-error alert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Mobile.Core.ViewModels;
using Xamarin.Forms;

namespace Mobile.Core.Views
{
    public class ManageProfileView : AuthenticatedContentPage
    {
        ManageProfileViewModel _viewModel;
        ManageProfileViewModel ViewModel { get { return _viewModel ?? (_viewModel = new ManageProfileViewModel()); } }


        public ManageProfileView()
        {
            Title = Mobile.Core.Resources.Labels.Profile;

            BindingContext = ViewModel;

            Content = new LoadingLayout();
        }


        /// <summary>
        /// Runs on appearance rather than once at initialization, so returning to the page
        /// refetches the profile and replaces Content with a new form built from that data.
        /// </summary>
        protected override async void OnAuthenticatedAppearing()
        {
            base.OnAuthenticatedAppearing();

            // Runs before the awaits because OnDisappearing clears all toolbar items; adding the
            // button on each appearance restores Done even if the load then fails.
            RegisterToolbarItems();

            try
            {
                await ViewModel.GetProfile();

                await OnInitializingSuccessAsync();
            }
            catch (Exception ex)
            {
                // Unlike the commissions page, the alert uses a fixed loading-failure message
                // instead of including ex.Message.
                this.LogWithAlert(ex, Mobile.Core.Resources.Labels.Error_LoadingListFailed);
            }
        }

        /// <summary>
        /// No await inside, so it builds synchronously; each bound property name resolves through
        /// the BindingContext set in the constructor.
        /// </summary>
        protected override async Task OnInitializingSuccessAsync()
        {
            var scrollView = new ScrollView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
		            Padding = new Thickness(App.Layouts.Margin),
		            Children =
		            {
                        // Avatar displayed at top of Profile page
                        new Mobile.Core.Controls.Avatar(App.Identity.CustomerID, true) { HorizontalOptions = LayoutOptions.Center },

                        App.Controls.HorizontalSpacer(),

                        // First name and last name side by side
			            new StackLayout
			            {
				            Orientation = StackOrientation.Horizontal,
				            HorizontalOptions = LayoutOptions.FillAndExpand,
				            Padding = new Thickness(0.0),
				            Spacing = App.Layouts.Margin,
				            Children = {
					            App.Controls.Entry(Mobile.Core.Resources.Labels.FirstName).Bind(Controls.FloatLabelEntry.TextProperty, "FirstName").With(c => c.HorizontalOptions = LayoutOptions.FillAndExpand),
					            App.Controls.Entry(Mobile.Core.Resources.Labels.LastName).Bind(Controls.FloatLabelEntry.TextProperty, "LastName").With(c => c.HorizontalOptions = LayoutOptions.FillAndExpand),
				            }
			            },

                        // Company
                        App.Controls.Entry(Mobile.Core.Resources.Labels.Company).Bind(Controls.FloatLabelEntry.TextProperty, "Company"),

                        // Email
                        App.Controls.EmailEntry().Bind(Controls.FloatLabelEntry.TextProperty, "Email"),

                        // Phone
                        App.Controls.PhoneEntry(Mobile.Core.Resources.Labels.PhoneNumber).Bind(Controls.FloatLabelEntry.TextProperty, "Phone"),
		            }
		        }
            };

            Content = scrollView;
        }

        protected void RegisterToolbarItems()
        {
            // The removal guard matters if appearing runs twice without a disappearing in between;
            // after OnDisappearing the list is already empty.
            var doneItem = ToolbarItems.FirstOrDefault(c => c.Text == Mobile.Core.Resources.Labels.Done);
            if (doneItem != null)
            {
                ToolbarItems.Remove(doneItem);
            }

            var doneButton = new ToolbarItem
            {
                Text = Mobile.Core.Resources.Labels.Done,
                Order = ToolbarItemOrder.Primary,
                Icon = "toolbar_check.png",
                CommandParameter = this
            };
            doneButton.SetBinding(MenuItem.CommandProperty, "DoneCommand");

            ToolbarItems.Add(doneButton);
        }

        protected override void OnDisappearing()
        {
            // Clears every toolbar item, not just Done, before the base handler runs.
            ToolbarItems.Clear();

            base.OnDisappearing();
        }
    }
}
