/*
 * Lists report definitions and opens a tapped report inside the app. OnInitializing loads the
 * reports once through the view model, then builds a list with an empty-state overlay of the same
 * bounds. Tapping a row puts a token generated for the current customer into the report's URL and
 * pushes an in-app web page.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Mobile.Core.Controls;
using Mobile.Core.Converters;
using Mobile.Core.Cryptography;
using Mobile.Core.Models;
using Mobile.Core.Services;
using Mobile.Core.Resources;
using Mobile.Core.ViewModels;
using Mobile.Core.ViewModels.Reports;
using Xamarin.Forms;


namespace Mobile.Core.Views.Reports
{
	public class DemoReportListView : AuthenticatedContentPage
	{
		private DemoReportListViewModel _viewModel;

		private bool _initialized;

		private DemoReportListViewModel ViewModel
		{
			get { return _viewModel ?? (_viewModel = new DemoReportListViewModel()); }
		}

		public DemoReportListView ()
		{
			Title = Labels.Reports;
            this.Padding = 0;
			BackgroundColor = Color.White;
			BindingContext = ViewModel;
			Content = new LoadingLayout ();
		}

		protected override async void OnInitializing()
		{
			base.OnInitializing();

			// The flag is set before the load starts, so any later call returns without reloading,
			// even while the first load is awaiting or after it failed.
			if (_initialized)
				return;

			try {
				_initialized = true;

				App.Logger.Log("ReportListView Loading");

				await ViewModel.GetReports();

				await OnInitializingSuccessAsync();
			} catch (Exception ex) {
				ex.LogWithAlert(this, Labels.Error_LoadingListFailed);
			}
		}

		protected override async Task OnInitializingSuccessAsync()
		{
			var layout = new RelativeLayout {HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.StartAndExpand};

			var reportsList = new ListView {HasUnevenRows = true, ItemsSource = ViewModel.ReportsList, ItemTemplate = new DataTemplate (typeof (ReportDefinitionCell))};


			var emptyList = new EmptyListLayout (Labels.NoReportsFound, "emptylist_quickreports.png");
			// Visible only when ReportsList is a List<ReportDefinition> with zero items; a null
			// list makes the comparison false, so the overlay stays hidden.
			emptyList.SetBinding (VisualElement.IsVisibleProperty,
				new Binding
				{
					Path = "ReportsList",
					Converter = new ValueConverter<bool>(value => (value as List<ReportDefinition>)?.Count == 0)
				});
            
			reportsList.ItemTapped += async (sender, e) => {
				var report = e.Item as ReportDefinition;

				// Non-report items are ignored; in every case the selection is cleared afterwards,
				// so the same row can be tapped again.
				if (report != null) {
					var token = new SilentLoginToken().Create(App.Identity.CustomerID);
					// The token is URL-encoded because it is placed inside a URL, substituted into
					// the report's format string at {0}.
					token = WebUtility.UrlEncode(token);

					var url = string.Format(report.Url, token);

					await App.Navigation.PushAsync(new ExternalWebView(report.Title, url, false));
				}

				((ListView)sender).SelectedItem = null;
			};

			layout.Children.Add(reportsList, Constraint.Constant(0), Constraint.Constant(0),
				Constraint.RelativeToParent(parent => parent.Width),
				Constraint.RelativeToParent(parent => parent.Height));

			// The overlay copies the list's position and size, so it covers the list exactly.
			layout.Children.Add(emptyList, Constraint.RelativeToView(reportsList, (parent, sibling) => sibling.X),
				Constraint.RelativeToView(reportsList, (parent, sibling) => sibling.Y),
				Constraint.RelativeToView(reportsList, (parent, sibling) => sibling.Width),
				Constraint.RelativeToView(reportsList, (parent, sibling) => sibling.Height));

			Content = layout;
		}
	}
}
