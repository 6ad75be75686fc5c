using System.Threading.Tasks;
using Mobile.Core.Controls;
using Mobile.Core.Converters;
using Mobile.Core.Models;
using Mobile.Core.Resources;
using Mobile.Core.ViewModels;
using Xamarin.Forms;


namespace Mobile.Core.Views
{
	/// <summary>
	/// List, empty and loading layouts share one RelativeLayout. The empty and loading layouts copy
	/// the list's bounds and draw over it in the order they are added.
	/// </summary>
	public class NewsListView : AuthenticatedContentPage<NewsListViewModel>
	{
		public NewsListView ()
		{
			Title = Labels.News;
			// This is a placeholder until OnInitializingSuccessAsync replaces Content.
			Content = new LoadingLayout ();
		}

		/// <summary>
		/// Occurs when the page is initialized; attempts to populate the news list
		/// </summary>
		protected override async void OnInitializing()
		{
			base.OnInitializing ();

			try
			{
				await ViewModel.GetNewsItemsAsync ();

				// ItemsSource takes the collection present at this point. Only the visibility
				// bindings follow later changes to NewsItems.
				await OnInitializingSuccessAsync ();
			}
			catch (System.Exception ex)
			{
				this.LogWithAlert (ex, Labels.Error_LoadingListFailed);
			}
		}

		/// <summary>
		/// Builds the news list; an empty list displays the empty layout
		/// </summary>
		/// <returns></returns>
		protected override async Task OnInitializingSuccessAsync()
		{

			// Wrapper to allow positioning over list
			var wrapper = new RelativeLayout
			{
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.StartAndExpand
			};

			// Items
			var list = new ListView {
				HasUnevenRows = true,
				ItemsSource = ViewModel.NewsItems,
				ItemTemplate = new DataTemplate (typeof(NewsListItemCell)),
			};


			// Cell tapped
			list.ItemTapped += async (sender, e) =>
			{
				// Clear selected
				((ListView)sender).SelectedItem = null;

				// Tapped items that are not a CompanyNewsItem are ignored.
				var newsItem = e.Item as CompanyNewsItem;
				if (newsItem != null)
				{
					// Pushes onto the stack that MasterView assigns to App.Navigation, so back
					// returns to this list.
					await App.Navigation.PushAsync(new NewsDetailView(newsItem.CompanyNewsItemID));
				}
			};

			// Only show list on success
			list.SetBinding (
				VisualElement.IsVisibleProperty, new Binding
				{
					Path = "NewsItems",
					Converter = new ValueConverter<bool>(value =>
					(value as System.Collections.Generic.List<CompanyNewsItem>) != null && (value as System.Collections.Generic.List<CompanyNewsItem>)?.Count > 0)
				});

			// Position list full container size
			wrapper.Children.Add (
				list,
				Constraint.Constant (0),
				Constraint.Constant (0),
				Constraint.RelativeToParent (parent => parent.Width),
				Constraint.RelativeToParent (parent => parent.Height));



			// Status layout; show no news found
			var emptyLayout = new EmptyListLayout (Labels.NoNewsFound, "emptylist_news.png", false, 100);
			// The list needs a non-null list with Count above zero, and this layout needs a
			// non-null list with Count exactly zero. A null NewsItems therefore shows neither of
			// them.
			emptyLayout.SetBinding (
				VisualElement.IsVisibleProperty, new Binding 
				{
					Path = "NewsItems",
					Converter = new ValueConverter<bool>(value => (value as System.Collections.Generic.List<CompanyNewsItem>)?.Count == 0)
				});

			// Position status layout container
			wrapper.Children.Add (
				emptyLayout,
				Constraint.RelativeToView(list, (parent, sibling) =>  sibling.X),
				Constraint.RelativeToView(list, (parent, sibling) =>  sibling.Y),
				Constraint.RelativeToView(list, (parent, sibling) =>  sibling.Width),
				Constraint.RelativeToView(list, (parent, sibling) =>  sibling.Height));


			// Loading layout
			var loadingLayout = new LoadingLayout ();

			// Show when busy
			loadingLayout.SetBinding (
				VisualElement.IsVisibleProperty, "IsBusy");

			// Position loading layout container
			wrapper.Children.Add (
				loadingLayout,
				Constraint.RelativeToView(list, (parent, sibling) =>  sibling.X),
				Constraint.RelativeToView(list, (parent, sibling) =>  sibling.Y),
				Constraint.RelativeToView(list, (parent, sibling) =>  sibling.Width),
				Constraint.RelativeToView(list, (parent, sibling) =>  sibling.Height));
			


			// Release
			Content = wrapper;
		}
	}
}
