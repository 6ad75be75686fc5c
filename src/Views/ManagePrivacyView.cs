/*
 * Shows the privacy settings page, whose only control is a switch bound to AllowActivityLogging on
 * a lazily created ManagePrivacyViewModel. The constructor sets the title and BindingContext.
 * OnInitializing then builds a row with the App Improvement title and description beside the
 * switch, loading no data first.
 */
using System;
using System.Threading.Tasks;
using Mobile.Core.ViewModels;
using Xamarin.Forms;

namespace Mobile.Core.Views
{
    public class ManagePrivacyView : AuthenticatedContentPage
    {
        ManagePrivacyViewModel _viewModel;
        /// <summary>
        /// The constructor's BindingContext assignment is the first access, so the switch binding
        /// resolves against this one instance.
        /// </summary>
        ManagePrivacyViewModel ViewModel { get { return _viewModel ?? (_viewModel = new ManagePrivacyViewModel()); } }


        public ManagePrivacyView()
        {
            Title = Mobile.Core.Resources.Labels.Privacy;

            // No LoadingLayout is assigned, since OnInitializing awaits no data before building
            // the layout.
            BindingContext = ViewModel;
        }

	    protected override async void OnInitializing()
	    {
		    base.OnInitializing();

            try
            {
                // This only builds the layout. If building throws, an alert shows the error.
                await OnInitializingSuccessAsync();
            }
            catch (Exception ex)
            {
                this.LogWithAlert(ex, String.Format(Mobile.Core.Resources.Labels.Alert_GenericErrorBodyWithExceptionFormat, ex.Message));
            }
        }

        /// <summary>
        /// Has no await, so it completes synchronously; StartAndExpand on the outer stack keeps the
        /// row at the top of the scroll area.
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
                    VerticalOptions = LayoutOptions.StartAndExpand,
		            Padding = new Thickness(App.Layouts.Margin),
		            Children =
		            {
                        // Privacy - App Improvement 
			            new StackLayout	{
				            // A horizontal row: the text column fills the remaining width and the
				            // switch sits to its right, separated by App.Layouts.Margin.
				            Orientation = StackOrientation.Horizontal,
				            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.StartAndExpand,
                            Spacing = App.Layouts.Margin,
				            Children = {
					            new StackLayout {
						            HorizontalOptions = LayoutOptions.FillAndExpand,
                                    Children = {
                                        //Title
							            App.Controls.PrimaryContentLabel(Mobile.Core.Resources.Labels.AppImprovementProgram),
							            App.Controls.SecondaryContentLabel(Mobile.Core.Resources.Labels.AppImprovementProgram_Description, textAlignment: TextAlignment.Center, allowMultilines: true),							
                                    }
						        },

                                // Activity Logging
                                new Switch {
                                    VerticalOptions = LayoutOptions.StartAndExpand,
							        }.Bind(Switch.IsToggledProperty, "AllowActivityLogging"),
				            }
			            }
		            }
		        }
            };
            
            Content = scrollView;
        }
    }
}
