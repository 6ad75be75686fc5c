/*
 * Shows a loading indicator while Initialize runs on a background task, then replaces the content
 * on the main thread with an empty horizontal StackLayout.
 */
namespace Mobile.Core.Views {
	using System;
	using System.Threading.Tasks;
	using Mobile.Core.Converters;
	using Mobile.Core.Helpers;
	using Mobile.Core.Models;
	using Mobile.Core.Resources;
	using Mobile.Core.ViewModels;
	using Xamarin.Forms;

    public class TrackOrderView : AuthenticatedContentPage {
		LoadingLayout loadingLayout;

		public TrackOrderView (int orderID) : base () {
			Title = Labels.TrackOrder;
			Padding = App.Layouts.ModalPadding;

			loadingLayout = new LoadingLayout ();
			// Both the spinner's running state and its visibility follow IsBusy on the page's
			// binding context.
			loadingLayout.Indicator.SetBinding (ActivityIndicator.IsRunningProperty, "IsBusy");
			loadingLayout.Indicator.SetBinding (View.IsVisibleProperty, "IsBusy");

			Content = loadingLayout;

			// Starts initialization on the thread pool without awaiting it, so the constructor
			// returns at once.
			Task.Run (() => Initialize ());
		}

		public async Task Initialize () {
			await Load ();
			// Render assigns Content, so it is marshalled to the main thread.
			Device.BeginInvokeOnMainThread (() => {
				Render ();
			});
		}

		public async Task Load () {

		}

		void Render () {

			var dashboard = new StackLayout {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Orientation = StackOrientation.Horizontal,
				Padding = new Thickness (0),
				Spacing = 0
			};

			this.Content = dashboard;
		}
	}
}
