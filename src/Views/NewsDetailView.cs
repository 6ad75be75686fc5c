/*
 * Shows one company news item. The constructor stores the item ID on the view model and shows a
 * loading layout. Initialization fetches the item and only then replaces the content with a
 * scrolling column of title, relative creation time, separator and body. The labels bind to
 * NewsItem paths on the inherited binding context rather than copying values, and a failure in
 * either step is logged with an alert.
 */
using System;
using System.Threading.Tasks;
using Mobile.Core.Controls;
using Mobile.Core.Converters;
using Mobile.Core.Resources;
using Mobile.Core.ViewModels;
using Xamarin.Forms;


namespace Mobile.Core.Views
{
	public class NewsDetailView : AuthenticatedContentPage<NewsDetailViewModel>
	{
		/// <summary>
		/// Displays detail of a news item
		/// </summary>
		/// <param name="companyNewsItemID"></param>
		public NewsDetailView (int companyNewsItemID)
		{
			// Set in the constructor so the view model already holds the ID when GetNewsItemAsync
			// runs during initialization.
			ViewModel.NewsItemID = companyNewsItemID;

			// Title is only set on Android
			if (Device.OS == TargetPlatform.Android) {
				Title = Labels.News;
			}

			Content = new LoadingLayout ();
		}

		/// <summary>
		/// Occurs when the page is initialized; attempts to populate the view
		/// </summary>
		protected override async void OnInitializing()
		{
			base.OnInitializing ();

			// On a failure Content stays the loading layout.
			try
			{
				// Awaited first so the layout built next binds to a loaded NewsItem.
				await ViewModel.GetNewsItemAsync ();

				await OnInitializingSuccessAsync ();
			}
			catch (Exception ex)
			{
				this.LogWithAlert (ex, Labels.Error_LoadingListFailed);
			}
		}

		protected override async Task OnInitializingSuccessAsync()
		{

			// Container
			var scroll = new ScrollView 
			{ 
				HorizontalOptions = LayoutOptions.FillAndExpand, 
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.White,
				IsClippedToBounds = true
			};

			var numberContainer = new StackLayout
			{ 
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Orientation = StackOrientation.Vertical,
				BackgroundColor = Color.White,
				Spacing = 0,
				Padding = App.Layouts.Margin
			};

			var titleLabel = new NumberLabel
			{
				FontSize = 28,
				TextColor = App.Colors.Primary,
			};
			titleLabel.SetBinding (Label.TextProperty, "NewsItem.Title");
			numberContainer.Children.Add (titleLabel);

			var detailLabel = new NumberLabel
			{
				FontSize = 16,
				TextColor = App.Colors.Muted,
			};
			detailLabel.SetBinding (Label.TextProperty, new Binding 
			{
				Path = "NewsItem.CreatedDate",
				Converter = new ValueConverter<string> (value => GlobalUtilities.GetFormattedTimeDifference (Convert.ToDateTime (value), DateTime.Now))
			});
			numberContainer.Children.Add (detailLabel);

			var separator = App.Controls.Separator ();
			// Half the margin goes on each side, so a margin of 20 gives 10 above and 10 below,
			// one margin in total.
			separator.SpacingBefore = App.Layouts.Margin / 2;
			separator.SpacingAfter = App.Layouts.Margin / 2;
			numberContainer.Children.Add (separator);

			var bodyLabel = App.Controls.SecondaryContentLabel(null, 1, true);
			bodyLabel.TextColor = App.Colors.Text;
			bodyLabel.SetBinding (Label.TextProperty, "NewsItem.Body");

			numberContainer.Children.Add (bodyLabel);

			scroll.Content = numberContainer;
			// Replacing Content here is what removes the loading layout.
			Content = scroll;
		}
	}
}
