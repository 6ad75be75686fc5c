/*
 * Loads the items of one web category and shows them in a full-page list, with an empty-list
 * message laid over it when there are none. The constructor stores the category on the view model
 * and titles the page from it; OnInitializing then awaits the load, builds the layout only after
 * it succeeds, and sends any exception to OnInitializingError.
 */
using System;
using Mobile.Core.Models;
using Mobile.Core.ViewModels;
using System.Collections;
using System.Threading.Tasks;
using Xamarin.Forms;
using Mobile.Core.Converters;

namespace Mobile.Core.Views
{
    public class ItemListView : AuthenticatedContentPage<ItemListViewModel>
    {
        public ItemListView(WebCategory webCategory)
        {
            // Stored first because the title on the next line is read back from the view model's
            // category.
            ViewModel.WebCategory = webCategory;

            Title = ViewModel.WebCategory.WebCategoryDescription;
            // Placeholder until OnInitializingSuccessAsync assigns the real layout.
            Content = new LoadingLayout();
        }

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
            RelativeLayout relativeLayout = new RelativeLayout()
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand
            };


            // Visible only when ListItems is a list with entries, e.g. Count 5 gives true and
            // Count 0 false; ItemsSource itself is not bound.
            var listView = new ListView()
            {
                HasUnevenRows = true,
                ItemsSource = ViewModel.ListItems
            }.Bind(IsVisibleProperty, "ListItems", (value) => value is IList && ((IList)value).Count > 0);
            // Runs before the view model's tap handler, clearing the selection each time.
            listView.ItemTapped += (s, e) => ((ListView)s).SelectedItem = null;

            var viewModel = ViewModel;
            if (viewModel != null)
            {
                listView.ItemTemplate = viewModel.GetListViewDataTemplate();
                listView.ItemTapped += viewModel.OnListItemTapped;
            }

            relativeLayout.Children.Add(listView,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent((parent) => parent.Width),
                Constraint.RelativeToParent((parent) => parent.Height));

            var emptyListLayout = new EmptyListLayout(Mobile.Core.Resources.Labels.NoItemsFound, "emptylist_orders.png");
            // True only for an empty list, so a null ListItems leaves both views hidden.
            emptyListLayout.SetBinding(IsVisibleProperty, new Binding()
            {
                Path = "ListItems",
                Converter = new ValueConverter<bool>((value) => value is IList && ((IList)value).Count == 0)
            });
            relativeLayout.Children.Add(emptyListLayout,
                Constraint.RelativeToView(listView, (parent, sibling) => sibling.X),
                Constraint.RelativeToView(listView, (parent, sibling) => sibling.Y),
                Constraint.RelativeToView(listView, (parent, sibling) => sibling.Width),
                Constraint.RelativeToView(listView, (parent, sibling) => sibling.Height));

            Content = relativeLayout;
        }
    }
}
