/*
 * Lists report definitions and opens a tapped report in the device's external handler.
 * OnInitializing loads the reports once through the view model and then builds a relative layout.
 * In that layout, an empty-state overlay and a loading overlay share the list's bounds. Tapping a
 * row substitutes a token generated for the current customer into the report's URL format.
 */
using System;
using System.Collections.Generic;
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
	public class ReportListView : AuthenticatedContentPage
	{
		private ReportListViewModel _viewModel;

		private bool _initialized;

		private ReportListViewModel ViewModel
		{
			get { return _viewModel ?? (_viewModel = new ReportListViewModel()); }
		}

		public ReportListView ()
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

			// The flag is set before the load starts, so later calls never reload, including after
			// a failed load.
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
			// list makes the comparison false and keeps the overlay hidden.
			emptyList.SetBinding (VisualElement.IsVisibleProperty,
				new Binding
				{
					Path = "ReportsList",
					Converter = new ValueConverter<bool>(value => (value as List<ReportDefinition>)?.Count == 0)
				});
            
			reportsList.ItemTapped += async (sender, e) => {
				var report = e.Item as ReportDefinition;

				// Non-report items are ignored; the selection is cleared in every case, so the
				// same row can be tapped again.
				if (report != null) {
					var token = new SilentLoginToken().Create(App.Identity.CustomerID);

					// The token goes into the format string unencoded, and the resulting URI is
					// opened by the device outside the app rather than pushed onto the navigation
					// stack.
					Device.OpenUri(new Uri(string.Format(report.Url, token)));
				}

				((ListView)sender).SelectedItem = null;
			};

			layout.Children.Add(reportsList, Constraint.Constant(0), Constraint.Constant(0),
				Constraint.RelativeToParent(parent => parent.Width),
				Constraint.RelativeToParent(parent => parent.Height));

			layout.Children.Add(emptyList, Constraint.RelativeToView(reportsList, (parent, sibling) => sibling.X),
				Constraint.RelativeToView(reportsList, (parent, sibling) => sibling.Y),
				Constraint.RelativeToView(reportsList, (parent, sibling) => sibling.Width),
				Constraint.RelativeToView(reportsList, (parent, sibling) => sibling.Height));

			var loadingLayout = new LoadingLayout();
			// Follows the view model's IsBusy and is added last, so while visible it sits above
			// both the list and the empty state.
			loadingLayout.SetBinding(IsVisibleProperty, "IsBusy");

			layout.Children.Add(loadingLayout, Constraint.RelativeToView(reportsList, (parent, sibling) => sibling.X),
				Constraint.RelativeToView(reportsList, (parent, sibling) => sibling.Y),
				Constraint.RelativeToView(reportsList, (parent, sibling) => sibling.Width),
				Constraint.RelativeToView(reportsList, (parent, sibling) => sibling.Height));

			Content = layout;
		}
	}
}
