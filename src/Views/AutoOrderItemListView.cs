/*
 * Shows the items of one web category as a list page. The constructor sets the category on the
 * view model and shows a loading layout. Initialization then loads the items and, on success,
 * replaces the content with a list stacked over an empty-list message; any exception goes to
 * OnInitializingError. Which of the two layers is visible follows the ListItems collection.
 */
namespace Mobile.Core.Views
{
	using System;
	using System.Threading.Tasks;
	using Xamarin.Forms;
	using Mobile.Core.Controls;
	using Mobile.Core.Converters;
	using Mobile.Core.Models;
	using Mobile.Core.ViewModels;
	using Mobile.Core.Resources;

	/// <summary>
	/// Auto order item list view.
	/// </summary>
	public class AutoOrderItemListView : AuthenticatedContentPage<AutoOrderItemListViewModel>
	{
		public AutoOrderItemListView(WebCategory webCategory)
		{
			ViewModel.WebCategory = webCategory;
			Title = ViewModel.WebCategory.WebCategoryDescription;
			Content = new LoadingLayout();
		}	

		/// <summary>
		/// This is async void, so this try/catch is the only place that handles failures from
		/// loading the items or building the page.
		/// </summary>
		protected override async void OnInitializing()
		{
			base.OnInitializing();

			try
			{
				await ViewModel.GetListItemsAsync();
				await OnInitializingSuccessAsync();
			}
			catch (Exception ex)
			{
				OnInitializingError(ex);
			}
		}

		protected override async Task OnInitializingSuccessAsync()
		{
			var parentView = new RelativeLayout {
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.StartAndExpand
			};

			// List view
			var listView = new ListView {
				ItemsSource = ViewModel.ListItems,
				HasUnevenRows = true
			}
			.Bind(ListView.IsVisibleProperty, "ListItems", (value) => ((value as System.Collections.IList) != null && (value as System.Collections.IList).Count > 0) ? true : false);

			// This handler is registered before the view model's handler, so the selection is
			// cleared first and a tapped row does not stay highlighted.
			listView.ItemTapped += (sender, e) => {
				// Deselect item
				((ListView)sender).SelectedItem = null;
			};

			// This is skipped only when ViewModel is null; the list then keeps its default
			// template, and a tap just clears the selection.
			IListViewViewModel listViewVM = ViewModel;
			if (listViewVM != null) {
				listView.ItemTemplate = listViewVM.GetListViewDataTemplate();
				listView.ItemTapped += listViewVM.OnListItemTapped;
			}

			parentView.Children.Add(listView,
			                        Constraint.Constant(0),
			                        Constraint.Constant(0),
			                        Constraint.RelativeToParent((parent) => parent.Width),
			                        Constraint.RelativeToParent((parent) => parent.Height));

			// No items found
			var emptyListConstroller = new EmptyListLayout(Labels.NoItemsFound, "emptylist_orders.png");
			// Visible only when ListItems is a list with zero entries, while the list view shows
			// only for a count above zero. When ListItems is null, neither layer shows.
			emptyListConstroller.SetBinding(EmptyListLayout.IsVisibleProperty, new Binding { Path = "ListItems", Converter = new ValueConverter<bool>((value) => ((value as System.Collections.IList) != null && (value as System.Collections.IList).Count == 0) ? true : false) });

			// Takes the list view's frame so the message fills the same area.
			parentView.Children.Add(emptyListConstroller,
			                        Constraint.RelativeToView(listView, (parent, sibling) => sibling.X),
			                        Constraint.RelativeToView(listView, (parent, sibling) => sibling.Y),
			                        Constraint.RelativeToView(listView, (parent, sibling) => sibling.Width),
			                        Constraint.RelativeToView(listView, (parent, sibling) => sibling.Height));

			Content = parentView;
		}
	}
}
